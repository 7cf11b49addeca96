namespace Sdmt.ElabMIT
{
    /// <summary>
    /// The parameters a chart can plot; each name is the PlotParam of the saved plot layouts.
    /// </summary>
    public enum PlotParameter
    {
        DeltaP, P0, P1, P2, P0P1, P2U, U, U0, Ud, Id, IdR2, SBTProfile, Kd, Ed, M, Su, Phi, phiax, phips,
        OCR, K0, SigmaH, SigmaTotH, SigmaV, SigmaP, Gamma, GammaVs, Vs, VsDMT, VsAndVsDMT, VsOrVsDMT,
        R0DMT, Rho, G0, G0DMT, G0AndG0DMT, G0OrG0DMT,
    }
}
