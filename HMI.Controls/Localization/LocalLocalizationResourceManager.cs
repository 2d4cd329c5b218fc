/*
 * Resolves resource sets for a culture by reading BaseName[_culture].resources streams embedded
 * directly in the main assembly, walking from the requested culture up through its parents. The
 * assembly's neutral resources language is treated as the invariant, suffix-less file. Results are
 * cached per requested culture name, and the base ResourceManager lookup is used only when no
 * embedded stream is found.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Text;

namespace HMI.Localization
{
    /// <summary>
    /// Helper class to make use of resources localized to a controls's assembly.
    /// </summary>
    /// <remarks>Loaded <see cref="System.Resources.ResourceSet"/> instances are cached per culture name.</remarks>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal class LocalLocalizationResourceManager : ResourceManager
    {
        /// <summary>
        /// Loaded sets keyed by the culture name originally requested, so later lookups skip the
        /// parent walk.
        /// </summary>
        private Dictionary<string, ResourceSet> sets = new Dictionary<string, ResourceSet>();
        private CultureInfo neutralResourcesCulture;

        public LocalLocalizationResourceManager(string baseName, System.Reflection.Assembly assembly)
            : base(baseName, assembly)
        {
        }

        protected override ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
        {
            ResourceSet set;
            if (sets.TryGetValue(culture.Name, out set))
            {
                return set;
            }

            if (neutralResourcesCulture == null)
            {
                // Read once from the main assembly's neutral-resources attribute.
                neutralResourcesCulture = GetNeutralResourcesLanguage(this.MainAssembly);
            }

            CultureInfo currentCulture = culture;
            while (true)
            {
                // The neutral language has no file of its own; its resources live in the
                // suffix-less invariant file.
                if (neutralResourcesCulture.Equals(currentCulture))
                {
                    currentCulture = CultureInfo.InvariantCulture;
                }

                // A set cached under a parent's name is returned here without being cached under
                // the requested name as well.
                if (sets.TryGetValue(currentCulture.Name, out set))
                {
                    return set;
                }

                // For de-DE the walk tries BaseName_de-DE.resources, then BaseName_de.resources,
                // then BaseName.resources.
                string resName = GetResourceFileName(currentCulture);
                Stream s = this.MainAssembly.GetManifestResourceStream(resName);
                if (s != null)
                {
                    set = new ResourceSet(s);
                    break;
                }

                if (tryParents == false)
                    break;

                if (CultureInfo.InvariantCulture.Equals(currentCulture))
                {
                    set = null;
                    break; // We've reached the root culture and still haven't loaded the neutral resources file. Give up.
                }
                currentCulture = currentCulture.Parent;
            }
            if (set == null)
            {
                // Falls back to the normal satellite-assembly lookup when no embedded stream
                // matched.
                set = base.InternalGetResourceSet(culture, createIfNotExists, tryParents);
            }
            if (set != null)
            {
                sets.Add(culture.Name, set);
            }
            return set;
        }

        protected override string GetResourceFileName(CultureInfo culture)
        {
            StringBuilder sb = new StringBuilder(255);
            sb.Append(this.BaseName);
            // Only the invariant culture omits the underscore and culture name.
            if (!(CultureInfo.InvariantCulture.Equals(culture)))
            {
                sb.Append('_');
                sb.Append(culture.Name);
            }
            sb.Append(".resources");
            return sb.ToString();
        }
    }
}
