/*
 * Adds to the partial Series class a shared opacity value, a shared flag and the PropertyType
 * enum.
 */
namespace Sdmt.View.Charts
{
    public partial class Series
    {
        #region Constants

        /// <summary>
        /// Static but not readonly, so any write changes it for every Series.
        /// </summary>
        private static double SoilOpacity = 1d;

        internal static bool Bordo = false;
        #endregion

        #region Properties

        /// <summary>
        /// Members number from zero in order, so inserting one shifts later values.
        /// </summary>
        public enum PropertyType
        {
            P0, P1, P2,
            DeltaP,
            U0,
            U0c,
            Id, IdR, IdR2, IdReal,
            Kd, Ed, EdId, M, Su, Phi,
            OCR, OCRQD,
            Ko, KoQD,
            SigmaH, SigmaTotH,
            SigmaP,
            SigmaV, SigmaPrimoV,
            Vs, VsPI, VsDMT,
            RhoDMT, G0DMT,
            Gamma,
            GammaVs,
            Ud, Rho, G0,
            VpPiUpper,
            VpPiLower,
            Thrust,
            PhiPs,
            PhiAx
        }
        #endregion
    }
}
