/*
 * Holds one reading: pressure, contact flag and two raw bytes, all set once by the constructor and
 * read-only after that.
 */
namespace Sdmt.Model
{
    public class DmtSample
    {
        public int Pressure { get; private set; }
        public bool DmtContact { get; private set; }
        public byte LSB { get; private set; }
        public byte MSB { get; private set; }

        /// <summary>
        /// Nuovo campione
        /// </summary>
        public DmtSample(byte msb, byte lsb, int pressure, bool contact)
        {
            // The constructor takes msb before lsb, and pressure is stored as passed.
            this.LSB = lsb;
            this.MSB = msb;
            Pressure = pressure;
            DmtContact = contact;
        }
    }
}
