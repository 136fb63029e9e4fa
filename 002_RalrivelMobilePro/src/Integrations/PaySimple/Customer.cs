/*
 * Customer name and email for an outgoing payment request; each field defaults to an empty string
 * rather than null.
 */
using System;

namespace Ralrivel.MobilePro.Integrations.PaySimple
{
    [Serializable]
    internal class Customer
    {
        public String FirstName { get; set; } = String.Empty;
        public String LastName { get; set; } = String.Empty;
        public String Email { get; set; } = String.Empty;
    }
}
