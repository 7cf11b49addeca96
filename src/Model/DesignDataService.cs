/*
 * Implements IDataService with members that each throw NotImplementedException, so an instance can
 * stand wherever the interface type is required, but any load or save call fails at once. No
 * method reads its arguments, touches the file system or keeps state, so call order does not
 * matter and every call behaves the same whatever paths, names or depths are passed. A caller that
 * catches the exception gets no partial result, and nothing is written.
 */
using System.Collections.Generic;

namespace Sdmt.Model
{
    /// <summary>
    /// Dummy Dataservice per il design
    /// </summary>
    public class DesignDataService : IDataService
    {
        /// <summary>
        /// No site is read from or written to any name; neither method returns null or an empty
        /// Site, because both fail before returning.
        /// </summary>
        public Site LoadSite(string siteName)
        {
            throw new System.NotImplementedException();
        }

        public string SaveSite(Site site, string SiteName)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// IsDmt gives neither true nor false for any filename, null and empty ones included.
        /// </summary>
        public bool IsDmt(string filename)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// The folder-based LoadDmt, the file-based LoadDmtFile and SaveDmt all fail alike, so no
        /// Dmt is built or saved and no result path string is produced.
        /// </summary>
        public Dmt LoadDmt(string path)
        {
            throw new System.NotImplementedException();
        }

        public Dmt LoadDmtFile(string filename)
        {
            throw new System.NotImplementedException();
        }

        public string SaveDmt(Dmt dati, string path)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Calibration loading and saving never touch a CalibrazioneDmt, so the three-decimal
        /// rounding of DeltaA and DeltaB for XML is never reached through this class.
        /// </summary>
        public CalibrazioneDmt LoadCalibrationDmt(string path)
        {
            throw new System.NotImplementedException();
        }

        public string SaveCalibrationDmt(CalibrazioneDmt dati, string path)
        {
            throw new System.NotImplementedException();
        }

        public ListaDissipazioni LoadDissipazioni(string path)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// The single-dissipation loads, by path and depth zd, by folder and depth, or by filename
        /// alone, all end the same way; zd is never compared, so no depth is matched.
        /// </summary>
        public Dissipazione LoadDissipazione(string path, double zd)
        {
            throw new System.NotImplementedException();
        }

        public Dissipazione LoadDissipazioneInFolder(string dataPath, double zd)
        {
            throw new System.NotImplementedException();
        }

        public Dissipazione LoadDissipazione(string filename)
        {
            throw new System.NotImplementedException();
        }

        public string SaveDissipazione(Dissipazione dissipazione, string path)
        {
            throw new System.NotImplementedException();
        }

        public ListaInclinazioni LoadInclinazioni(string path)
        {
            throw new System.NotImplementedException();
        }

        public string SaveInclinazioni(ListaInclinazioni dati, string path)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// headerOnly and waveType are ignored, so neither a header-only nor a full seismogram read
        /// happens.
        /// </summary>
        public List<SeismicData> LoadSismogrammi(string dataFolder, bool headerOnly)
        {
            throw new System.NotImplementedException();
        }

        public List<SeismicData> LoadSismogrammi(string path, string waveType, bool headerOnly)
        {
            throw new System.NotImplementedException();
        }

        public SeismicData LoadSismogramma(string dataPath, bool headerOnly)
        {
            throw new System.NotImplementedException();
        }

        public string SaveSismogrammi(List<SeismicData> dati, string path, string waveType)
        {
            throw new System.NotImplementedException();
        }

        public string SaveSismogramma(SeismicData dati, string path, string waveType)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// The argument order differs between the pair: Load takes path then waveType, while Save
        /// takes the data, then waveType, then path.
        /// </summary>
        public ListaElaborazioniTrueInterval LoadElaborazioniTrueInterval(string path, string waveType)
        {
            throw new System.NotImplementedException();
        }

        public string SaveElaborazioniTrueInterval(ListaElaborazioniTrueInterval dati, string waveType, string path)
        {
            throw new System.NotImplementedException();
        }

        public ElaborazioniPseudoInterval LoadElaborazioniPseudoInterval(string path, string waveType)
        {
            throw new System.NotImplementedException();
        }

        public string SaveElaborazioniPseudoInterval(ElaborazioniPseudoInterval dati, string waveType, string path)
        {
            throw new System.NotImplementedException();
        }

        public ListaLoadCycles LoadLoadCycles(string path)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// The load-cycle overloads mirror the dissipation ones, including the unused depth zd, and
        /// fail the same way.
        /// </summary>
        public LoadCycle LoadLoadCycle(string path, double zd)
        {
            throw new System.NotImplementedException();
        }

        public LoadCycle LoadLoadCycleInFolder(string dataPath, double zd)
        {
            throw new System.NotImplementedException();
        }

        public LoadCycle LoadLoadCycle(string filename)
        {
            throw new System.NotImplementedException();
        }

        public string SaveLoadCycle(LoadCycle loadCycle, string path)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// The options pair and the graph definition, page and option pairs return no default
        /// settings, so a caller gets no fallback object from this class.
        /// </summary>
        public ApplicationOptions LoadOptions(string path)
        {
            throw new System.NotImplementedException();
        }

        public string SaveOptions(ApplicationOptions dati, string path)
        {
            throw new System.NotImplementedException();
        }

        public ListaGrafici LoadGraphDefinitions(string path)
        {
            throw new System.NotImplementedException();
        }

        public string SaveGraphDefinitions(ListaGrafici dati, string path)
        {
            throw new System.NotImplementedException();
        }

        public ListaPagineGrafici LoadGraphPages(string path)
        {
            throw new System.NotImplementedException();
        }

        public string SaveGraphPages(ListaPagineGrafici dati, string path)
        {
            throw new System.NotImplementedException();
        }

        public GraphOption LoadGraphOptions(string path)
        {
            throw new System.NotImplementedException();
        }

        public string SaveGraphOptions(GraphOption dati, string path)
        {
            throw new System.NotImplementedException();
        }
    }
}
