/*
 * Control kinds a field can be shown as, from text boxes to maps, signatures and colors.
 */
using System;

namespace Ralrivel.MobilePro.Data.System.Field
{
    public enum FieldControlType
    {
        AdvancedNotes, Barcode, Button, CheckBox, Date, DateTime, Email, Field,
        FileUpload, Label, Map, MonthYear, Password, Select, Signature, Table,
        Text, Hyperlink, Image, Color
    }
}
