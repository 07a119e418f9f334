/*
 * Pairs a manifest with the category tree built from it, so the selections can later be written
 * back into that same manifest.
 */
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using System.Collections.Generic;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    public sealed class HEPApplications
    {
        public ManifestObject ManifestObject { get; }
        public ActualObservableCollection<Category> Children { get; }

        public HEPApplications(ManifestObject manifestObject, IEnumerable<Category> categories)
        {
            ManifestObject = manifestObject;
            Children = new ActualObservableCollection<Category>(categories);
        }
    }
}
