// Stand-in for a sync job DLL.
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
