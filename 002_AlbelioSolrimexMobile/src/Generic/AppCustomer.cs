/*
 * Maps an AppCustomer value to a new CustomerSettings that holds the server API base address for
 * that customer.
 */
using Albelio.Solrimex.MobileMaui;

namespace Albelio.Solrimex.Mobile.Generic
{
    public enum AppCustomer
    {
        Albelio,
        Cyleto
    }

    public class CustomerHandler
    {
        public static CustomerSettings Create(AppCustomer customer)
        {
            CustomerSettings customerSettings = new CustomerSettings();
            // A value outside the two enum cases matches no branch, so ServerApiAddress stays
            // null.
            switch (customer)
            {
                case AppCustomer.Albelio:
                    customerSettings.ServerApiAddress = "https://server-one.example";
                    break;
                case AppCustomer.Cyleto:
                    customerSettings.ServerApiAddress = "https://server-two.example";
                    break;
            }

            return customerSettings;
        }
    }

    public class CustomerSettings
    {
        public string ServerApiAddress { get; set; }
    }
}
