/*
 * Adds a Mediebank item to the CMS global menu that links to the add-on's route under the UI path.
 * IsAvailable returns true, so no extra check hides the item.
 */
using System;
using System.Collections.Generic;
using EPiServer.Shell.Navigation;

namespace Mediebank.Optimizely.CMS
{
    [MenuProvider]
    public class MediebankMenuProvider : IMenuProvider
    {
        public const string Url = "Mediebank.Optimizely";

        public IEnumerable<MenuItem> GetMenuItems()
        {
            // Normalized the same way as the mapped route, so the link matches it, e.g.
            // '/episerver/Mediebank.Optimizely'.
            var uiUrl = EPiServer.Configuration.Settings.Instance.UIUrl.OriginalString
                .TrimStart('~')
                .TrimStart('/')
                .TrimEnd('/');
            var navigationItem = new UrlMenuItem("Mediebank", "/global/cms/mediebank", $"/{uiUrl}/Mediebank.Optimizely")
            {
                IsAvailable = _ => true,
                SortIndex = 500
            };

            return new List<MenuItem> { navigationItem };
        }
    }
}
