using System;

namespace Sdmt.Model
{
    /// <summary>
    /// Class for saving thrust data
    /// </summary>
    [Serializable]
    public class ThrustData
    {
        /// <summary>
        /// Blade thickness [m]
        /// </summary>
        public double BladeThickness { get; set; }

        /// <summary>
        /// Blade width [m]
        /// </summary>
        public double BladeWidth { get; set; }

        /// <summary>
        /// Factor for the reduction of the friction diameter along the depth
        /// </summary>
        public double DiamFrictionReducer { get; set; }

        /// <summary>
        /// Factor for the ratio between sign(delta) and 3*sign(phi)
        /// </summary>
        public double DeltaToPhi { get; set; }

        /// <summary>
        /// Weight of rods per unit length [N/m]
        /// </summary>
        public double RodWeight { get; set; }

        /// <summary>
        /// Diameter of rod
        /// </summary>
        public double RodDiameter { get; set; }

        /// <summary>
        /// MemberwiseClone suffices because every member is a double; adding a reference-typed
        /// member would leave it shared between copies.
        /// </summary>
        public ThrustData ShallowCopy()
        {
            return (ThrustData)this.MemberwiseClone();
        }
    }   // End class ThrustData
}        // End namespace Sdmt.Model
