/*
 * Stores three-axis readings IX, IY, IZ with a reference set ZeroIX, ZeroIY, ZeroIZ, serialized by
 * the default XmlSerializer, and derives angles in degrees from them. CalcolaAngoli turns each
 * reading into two axis angles taken relative to the reference set, plus one combined angle.
 * CalcolaAngoliZero gives the axis angles of the reference set alone. The angle properties are
 * marked XmlIgnore and must be recomputed after loading. DeepCopy on an element or on a list
 * produces independent copies.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Sdmt.Model
{
    /// <summary>
    /// Each entry appears as a repeated Inclinazione element directly under the root, with no
    /// wrapper element around the list.
    /// </summary>
    [XmlRoot]

    public class ListaInclinazioni
    {
        [XmlElement(typeof(Inclinazione), ElementName = "Inclinazione")]
        public List<Inclinazione> Inclinazioni { get; set; }

        public ListaInclinazioni()
        {
            Inclinazioni = new List<Inclinazione>();
        }
    }

    /// <summary>
    /// Public properties are serialized as child elements. AngleCoeff is private and not
    /// serialized, so a loaded object always takes 57.296 from its initializer.
    /// </summary>
    public class Inclinazione
    {
        public Double Z { get; set; }

        public Int32 IX { get; set; }

        public Int32 IY { get; set; }

        public Int32 IZ { get; set; }

        public DateTime DataOra { get; set; }

        public Int32 SDMT { get; set; }

        public int ZeroIX { get; set; }
        public int ZeroIY { get; set; }
        public int ZeroIZ { get; set; }

        /// <summary>
        /// Set by CalcolaAngoli or CalcolaAngoliZero and never stored, so all three are 0 after
        /// deserialization until one of those methods runs.
        /// </summary>
        [XmlIgnore]
        public Double Angle1 { get; set; }
        [XmlIgnore]
        public Double Angle2 { get; set; }
        [XmlIgnore]
        public Double Angle { get; set; }

        
        /*
        * AngleCoeff = 360 / 2 * PI = 360 / 6.2832 = 57.296
        */
        private double AngleCoeff = 57.296;

        /// <summary>
        /// Every field is a value type (numbers and DateTime), so this copy already shares no state
        /// with the original.
        /// </summary>
        public Inclinazione ShallowCopy()
        {
            return (Inclinazione)this.MemberwiseClone();
        }

        /// <summary>
        /// Copies the fields one by one, AngleCoeff included. A field added to the class must also
        /// be added here, which ShallowCopy does not require.
        /// </summary>
        public Inclinazione DeepCopy()
        {
            Inclinazione ret = new Inclinazione();
            ret.Z = this.Z;
            ret.IX = this.IX;
            ret.IY = this.IY;
            ret.IZ = this.IZ;
            ret.DataOra = this.DataOra;
            ret.SDMT = this.SDMT;

            ret.ZeroIX = this.ZeroIX;
            ret.ZeroIY = this.ZeroIY;
            ret.ZeroIZ = this.ZeroIZ;

            ret.Angle1 = this.Angle1;
            ret.Angle2 = this.Angle2;
            ret.Angle = this.Angle;
            ret.AngleCoeff = this.AngleCoeff;

            return ret;
        }

        /// <summary>
        /// Angle1 is atan(IX / sqrt(IZ² + IY²)) in degrees minus the same angle of the reference
        /// set; Angle2 does the same for IY. Angle combines both through their tangents. Example:
        /// reference 0, 0, 1000 and reading IX 100, IY 0, IZ 1000 gives Angle1 = 57.296 · atan(0.1)
        /// ≈ 5.711, Angle2 = 0 and Angle ≈ 5.711.
        /// </summary>
        public void CalcolaAngoli()
        {
            // Each set needs IZ nonzero or both IX and IY nonzero, which keeps every square-root
            // denominator above zero: when IZ is 0, IX and IY are both nonzero. Otherwise all
            // three angles become 0.
            if ((IZ != 0 || (IX != 0 && IY != 0)) && (ZeroIZ != 0 || (ZeroIX != 0 && ZeroIY != 0)))
            {
                // The int numerator is divided by the double from Math.Sqrt, so the division is in
                // floating point.
                Double sin1 = AngleCoeff * Math.Atan(ZeroIX / (Math.Sqrt(Math.Pow(ZeroIZ, 2) + Math.Pow(ZeroIY, 2))));
                Double sin2 = AngleCoeff * Math.Atan(ZeroIY / (Math.Sqrt(Math.Pow(ZeroIZ, 2) + Math.Pow(ZeroIX, 2))));

                Angle1 = AngleCoeff * Math.Atan(IX / (Math.Sqrt(Math.Pow(IZ, 2) + Math.Pow(IY, 2)))) - sin1;
                Angle2 = AngleCoeff * Math.Atan(IY / (Math.Sqrt(Math.Pow(IZ, 2) + Math.Pow(IX, 2)))) - sin2;
                // Dividing by AngleCoeff turns degrees back into radians for Math.Tan.
                Angle = AngleCoeff * Math.Atan(Math.Sqrt(Math.Pow(Math.Tan(Angle1 / AngleCoeff), 2) + Math.Pow(Math.Tan(Angle2 / AngleCoeff), 2)));
            }
            else
            {
                Angle1 = Angle2 = Angle = 0;
            }
        }

        /// <summary>
        /// Uses the reference set alone, with the same guard and formulas as CalcolaAngoli. Angle
        /// is reset only in the else branch; when the reference set passes the guard, Angle keeps
        /// its previous value.
        /// </summary>
        public void CalcolaAngoliZero()
        {

            if (ZeroIZ != 0 || (ZeroIX != 0 && ZeroIY != 0))
            {

                Angle1 = AngleCoeff * Math.Atan(ZeroIX / (Math.Sqrt(Math.Pow(ZeroIZ, 2) + Math.Pow(ZeroIY, 2))));
                Angle2 = AngleCoeff * Math.Atan(ZeroIY / (Math.Sqrt(Math.Pow(ZeroIZ, 2) + Math.Pow(ZeroIX, 2))));
            }
            else
            {
                Angle1 = Angle2 = Angle = 0;
            }
        }
    }

    public static class ListExtensions
    {
        /// <summary>
        /// Returns a new list holding a DeepCopy of each element in the same order. An empty list
        /// gives an empty list, and a null list throws a NullReferenceException when the loop
        /// starts.
        /// </summary>
        public static List<Inclinazione> DeepCopy(this List<Inclinazione> originalList)
        {
            List<Inclinazione> copiedList = new List<Inclinazione>();

            foreach (var item in originalList)
            {
                copiedList.Add(item.DeepCopy());
            }

            return copiedList;
        }
    }
}
