/*
 * Holds one checklist page row in public fields: the page ID, the owning task ID, the page number,
 * the name, and the create and modify times, filled in by the page store's reader.
 */
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Ralrivel.MobilePro.Core;
using Microsoft.Data.Sqlite;
using System;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.System.ChecklistItem;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.Data.System.ChecklistPage
{
    public class ChecklistPageModelV10
    {
        public string mstrID;

        public string mstrIncidentTaskID;

        public int mintPageNumber;

        public string mstrName;

        public DateTime mdtCreateDate;

        public DateTime mdtModifyDate;
    }
}
