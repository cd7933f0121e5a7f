using System;




namespace PeopleCounterModel
{
    // this class holds a tiny bit of information about an available relay. the firmware doesn't know if
    // a relay is triggered locally, or on the CAN IO board

    public class AvailableRelay
    {
        public Int32 RelayID { get; set; }
        public Boolean OnCANIO { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            AvailableRelay second = obj as AvailableRelay;
            if (second == null)
            {
                return false;
            }


            return second.RelayID == RelayID && second.OnCANIO == OnCANIO;
        }

        public override int GetHashCode()
        {
            return RelayID.GetHashCode() ^
                   OnCANIO.GetHashCode();
        }

        public override string ToString()
        {
            String printableText = String.Empty;
            if (OnCANIO == true)
            {
                // On CAN IO, IDs 0 to 7 are IO channels shown from 1, and higher IDs are relays
                // numbered from 1, e.g. 8 shows as R1.
                if (RelayID <= 7)
                {
                    printableText = "CAN IO: IO" + (RelayID + 1);
                }
                else
                {
                    printableText = "CAN IO: R" + (RelayID - 7);
                }

            }
            else
            {
                // Local relays are shown numbered from 1, so ID 0 prints as "Relay: 1".
                printableText = "Relay: " + (RelayID + 1);
            }

            return printableText;
        }
    }
}
