/*
 * Holds three values, ZRef, Zabs and a nullable Thrust, each behind a property whose setter
 * assigns only when the new value differs, and offers a shallow copy of an item.
 */
using System.Runtime.CompilerServices;

namespace Sdmt.Model.Chart
{
    class ElabThrustMainListItem
    {
        private double zRef;
        public double ZRef
        {
            get
            {
                return zRef;
            }
            set
            {
                if (zRef != value)
                {
                    zRef = value;
                }
            }
        }
        private double zabs;
        public double Zabs
        {
            get
            {
                return zabs;
            }
            set
            {
                if (zabs != value)
                {
                    zabs = value;
                }
            }
        }

        /// <summary>
        /// The public field and the Thrust property share one store, so a write through either is
        /// seen by both.
        /// </summary>
        public double? thrust;
        public double? Thrust
        {
            get
            {
                return thrust;
            }
            set
            {
                if (thrust != value)
                {
                    thrust = value;
                }
            }
        }

        /// <summary>
        /// Copies the argument, not this instance. With only value-type fields, the clone shares no
        /// state with the original.
        /// </summary>
        public ElabThrustMainListItem ShallowCopy(ElabThrustMainListItem item)
        {
            return (ElabThrustMainListItem)item.MemberwiseClone();
        }
    }
}
