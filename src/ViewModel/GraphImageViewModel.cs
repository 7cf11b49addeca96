/*
 * Fetches pseudo-interval processing results for a named test, choosing between two PseudoInterval
 * queries by the wave argument and passing the shared MainViewModel to whichever runs.
 */
using Newtonsoft.Json;
using Sdmt.Model;
using System.Collections.Generic;
using System.Net.Http;
using WPFCustomMessageBox;

namespace Sdmt.ViewModel
{
    public class GraphImageViewModel : MyViewModelBase
    {

        public GraphImageViewModel() { 
        }

        public List<PseudoIntervalProcessing> GetPIElab(string testName, string onda)
        {
            List<PseudoIntervalProcessing> pseudoInterValProcessings = new List<PseudoIntervalProcessing>();
            // The match is exact and case-sensitive, so only "P" takes the first query; any other
            // value, including null or "p", falls through to GetPIElabVs.
            if (onda == "P")
            {
                pseudoInterValProcessings =
                    PseudoInterval.GetPIElab(MainViewModel, testName);
            }
            else
            {
                pseudoInterValProcessings = 
                    PseudoInterval.GetPIElabVs(MainViewModel, testName);
            }
            return pseudoInterValProcessings;
        }
    }
}
