/*
 * Reports a sensor's group, MAC address and port, with port status and battery voltage.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiSenbaseSensor
    {
        public string Group { get; set; }

        public string Mac { get; set; }

        public int Port { get; set; }

        public string PortStatus { get; set; }

        public decimal BatteryVoltage { get; set; }
    }
}
