// Stand-in for the sync job DLLs that the Sync Manager hands to SyncManagerExecute.
using System;

namespace SampleJob
{
    public class SampleJob
    {
        public bool Run(string workId, string apiUrl, string token, bool verbose)
        {
            if (verbose)
                Console.WriteLine("Sample job: work " + workId + ", api " + apiUrl);
            return Uri.IsWellFormedUriString(apiUrl, UriKind.Absolute);
        }
    }
}
