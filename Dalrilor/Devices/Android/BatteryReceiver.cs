/*
 * Parses battery dump output, line by line, into typed properties. Each line is split on ':' and
 * kept only when it gives exactly two parts. The trimmed key chooses the property, and the value
 * is parsed as a bool, an int, an enum cast from an int, or trimmed text. Unknown keys are
 * skipped, and a later line with the same key overwrites an earlier one.
 */
using SharpAdbClient;
using System.Collections.Generic;

namespace Dalrilor.Devices.Android
{
    internal class BatteryReceiver : MultiLineReceiver
    {
        public bool AcPowered { get; private set; }

        public bool UsbPowered { get; private set; }

        public bool WirelessPowered { get; private set; }

        public BatteryStatus Status { get; private set; }

        public BatteryHealth Health { get; private set; }

        public bool Present { get; private set; }

        public int Level { get; private set; }

        public int Scale { get; private set; }

        public int Voltage { get; private set; }

        public int Temperature { get; private set; }

        public string Technology { get; private set; }

        protected override void ProcessNewLines(IEnumerable<string> lines)
        {
            foreach (string line in lines)
            {
                string[] parts = line.Split(':');

                // Lines with no colon, or whose value holds another ':', are skipped. A header
                // such as 'state:' splits into two parts but matches no key.
                if (parts.Length != 2)
                {
                    continue;
                }

                switch (parts[0].Trim())
                {
                    case "AC powered":
                        // bool.Parse ignores surrounding whitespace, so ' true' parses; a value
                        // other than true or false throws out of ProcessNewLines.
                        this.AcPowered = bool.Parse(parts[1]);
                        continue;
                    case "USB powered":
                        this.UsbPowered = bool.Parse(parts[1]);
                        continue;
                    case "Wireless powered":
                        this.WirelessPowered = bool.Parse(parts[1]);
                        continue;
                    case "status":
                        // The raw integer code is cast straight to the enum, so a code with no
                        // named member still yields a value without error.
                        this.Status = (BatteryStatus)int.Parse(parts[1]);
                        continue;
                    case "health":
                        this.Health = (BatteryHealth)int.Parse(parts[1]);
                        continue;
                    case "present":
                        this.Present = bool.Parse(parts[1]);
                        continue;
                    case "level":
                        this.Level = int.Parse(parts[1]);
                        continue;
                    case "scale":
                        this.Scale = int.Parse(parts[1]);
                        continue;
                    case "voltage":
                        this.Voltage = int.Parse(parts[1]);
                        continue;
                    case "temperature":
                        this.Temperature = int.Parse(parts[1]);
                        continue;
                    case "technology":
                        this.Technology = parts[1].Trim();
                        continue;
                    default:
                        continue;
                }
            }
        }
    }
}
