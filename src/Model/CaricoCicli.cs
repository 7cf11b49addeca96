/*
 * Declares IDataService, a persistence contract for loading and saving each kind of test data:
 * sites, DMT soundings and their calibration, dissipations, inclinations, seismograms, true- and
 * pseudo-interval elaborations, load cycles, options, and graph definitions and pages. Each Load
 * method returns the model object, and every Save method returns a string. The file also declares
 * graph and line enums in Sdmt.Model, and module, page and pressure-unit enums in Sdmt.
 */
#pragma warning disable 1591

using System.Collections.Generic;

namespace Sdmt.Model
{
    public interface IDataService
    {
        Site LoadSite(string siteName);

        string SaveSite(Site site, string siteName);

        bool IsDmt(string filename);

        Dmt LoadDmt(string path);

        Dmt LoadDmtFile(string filename);

        string SaveDmt(Dmt dati, string path);

        CalibrazioneDmt LoadCalibrationDmt(string path);

        string SaveCalibrationDmt(CalibrazioneDmt dati, string path);

        ListaDissipazioni LoadDissipazioni(string path);

        /// <summary>
        /// These overloads find one dissipation by a path and depth zd, by a data folder and depth,
        /// or by a single file name.
        /// </summary>
        Dissipazione LoadDissipazione(string path, double zd);

        Dissipazione LoadDissipazioneInFolder(string dataPath, double zd);

        Dissipazione LoadDissipazione(string filename);

        string SaveDissipazione(Dissipazione dissipazione, string path);

        ListaInclinazioni LoadInclinazioni(string path);

        string SaveInclinazioni(ListaInclinazioni dati, string path);

        List<SeismicData> LoadSismogrammi(string dataFolder, bool headerOnly);

        List<SeismicData> LoadSismogrammi(string path, string waveType, bool headerOnly);

        SeismicData LoadSismogramma(string dataPath, bool headerOnly);

        string SaveSismogrammi(List<SeismicData> dati, string path, string waveType);

        string SaveSismogramma(SeismicData dati, string path, string waveType);

        ListaElaborazioniTrueInterval LoadElaborazioniTrueInterval(string path, string waveType);

        /// <summary>
        /// Unlike SaveSismogrammi, this method takes waveType before path; both are strings, so
        /// swapped arguments still compile.
        /// </summary>
        string SaveElaborazioniTrueInterval(ListaElaborazioniTrueInterval dati, string waveType, string path);

        ElaborazioniPseudoInterval LoadElaborazioniPseudoInterval(string path, string waveType);

        string SaveElaborazioniPseudoInterval(ElaborazioniPseudoInterval dati, string waveType, string path);

        ListaLoadCycles LoadLoadCycles(string path);

        LoadCycle LoadLoadCycle(string path, double zd);

        LoadCycle LoadLoadCycleInFolder(string dataPath, double zd);

        LoadCycle LoadLoadCycle(string filename);

        string SaveLoadCycle(LoadCycle dissipazione, string path);

        ApplicationOptions LoadOptions(string path);

        string SaveOptions(ApplicationOptions dati, string path);

        GraphOption LoadGraphOptions(string path);

        string SaveGraphOptions(GraphOption dati, string path);

        ListaGrafici LoadGraphDefinitions(string path);

        string SaveGraphDefinitions(ListaGrafici dati, string path);

        ListaPagineGrafici LoadGraphPages(string path);

        string SaveGraphPages(ListaPagineGrafici dati, string path);
    }

    public enum GraphType
    {
        GraphZ,
        SoilBehaviour,
        Chart
    }

    public enum LineType
    {
        SmoothLine,
        Line,
        Point
    }
}

namespace Sdmt
{
    internal enum Modules
    {
        /// <summary>
        /// Values start at 5, so default(Modules), which is zero, is not a named member.
        /// </summary>
        DMT = 5,
        S_Wave = 6,
        P_Wave = 7
    }

    /// <summary>
    /// Members take implicit values 0 to 14 in declared order, so inserting one renumbers every
    /// member after it.
    /// </summary>
    internal enum PageViewModelEnum
    {
        HomeView,
        SiteView,
        ElabDmt,
        Dissipazione,
        LoadCycles,
        VsAcquire,
        GraphsView,
        CalibrationView,
        DmtAcquireView,
        DiagnosticView,
        ReportView,
        ElabDiss,
        ElabLoadCycle,
        VsElab,
        Inclination,
    }

    /// <summary>
    /// Bar is 0, so it is the default unit.
    /// </summary>
    internal enum InputPressureUmEnum
    {
        Bar,
        kPa
    }
}
