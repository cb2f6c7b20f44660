/*
 * Page state carried through redirects: the listing, the zero-based page number and the current
 * search text.
 */
using Mediebank.Optimizely.Core;

namespace Mediebank.Optimizely.CMS
{    
    public class MediebankViewModel
    {
        public ImageList ImageList { get; set; }
        public int CurrentPage { get; set; }
        public string SearchText { get; set; }
    }
}
