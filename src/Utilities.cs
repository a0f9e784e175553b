using System.Collections;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using IDataObject = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject;
using IHierarchicalDataObject = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject;

namespace Zentevik.RennoZo.Viewing.Utils
{
    /// <summary>
    /// General helpers of the RennoZo viewing.
    /// </summary>
    public static class Utilities
    {
        /// <summary>Series Type (0054,1000); its first value is STATIC, DYNAMIC, GATED, WHOLE BODY, ...</summary>
        private const uint SeriesTypeTag = 0x00541000;

        /// <summary>The private series type, read where (0054,1000) is absent.</summary>
        private const uint PrivateSeriesTypeTag = 0x2001106E;

        /// <summary>Trigger Source or Type (0018,1061), e.g. EKG or RESP.</summary>
        private const uint TriggerSourceOrTypeTag = 0x00181061;

        /// <summary>Respiratory Motion Compensation Technique (0018,9170), e.g. BREATH_HOLD or GATING.</summary>
        private const uint RespiratoryMotionCompensationTechniqueTag = 0x00189170;

        /// <summary>
        /// True when the series is respiratory gated: a respiratory trigger — a Trigger Source or Type
        /// (0018,1061) containing RESP, or a Respiratory Motion Compensation Technique (0018,9170)
        /// containing GATING — is found on the object, a parent of it, or its first child (where PET keeps
        /// its instance attributes), and the series type, when there is one ((0054,1000), else (2001,106E),
        /// searched up the hierarchy), is GATED. The object may be the series or, for NM, the multi-frame
        /// image under it. A null series is not gated.
        /// </summary>
        /// <param name="series">The series (or NM image) object.</param>
        /// <returns>Whether the series is respiratory gated.</returns>
        public static bool IsRespGatedSeries(IHierarchicalDataObject series)
        {
            if (series == null)
            {
                return false;
            }

            string seriesType = FirstValue(series, SeriesTypeTag);
            if (seriesType == null)
            {
                seriesType = FirstValue(series, PrivateSeriesTypeTag);
            }
            if (seriesType != null && !seriesType.StartsWith("GATED", System.StringComparison.Ordinal))
            {
                return false;
            }

            if (HasRespiratoryTrigger(series))
            {
                return true;
            }
            IList children = series.Children;
            return children != null && children.Count > 0 && HasRespiratoryTrigger(children[0] as IDataObject);
        }

        private static bool HasRespiratoryTrigger(IDataObject dataObject)
        {
            if (dataObject == null)
            {
                return false;
            }
            string trigger = FirstValue(dataObject, TriggerSourceOrTypeTag);
            if (trigger != null && trigger.Contains("RESP"))
            {
                return true;
            }
            string technique = AllValues(dataObject, RespiratoryMotionCompensationTechniqueTag);
            return technique != null && technique.Contains("GATING");
        }

        /// <summary>
        /// The first value of the tag on the object or its nearest parent holding it, trimmed and upper
        /// case; null when absent or empty.
        /// </summary>
        private static string FirstValue(IDataObject dataObject, uint tag)
        {
            string[] values = DAIUtil.GetStringArrayValue(DAIUtil.FindTagInHierarchy(dataObject, tag), tag);
            if (values == null || values.Length == 0 || values[0] == null)
            {
                return null;
            }
            string value = values[0].Split('\\')[0].Trim().ToUpperInvariant();
            return value.Length == 0 ? null : value;
        }

        /// <summary>All values of the tag, as FirstValue finds it, joined by a backslash; null when absent.</summary>
        private static string AllValues(IDataObject dataObject, uint tag)
        {
            string[] values = DAIUtil.GetStringArrayValue(DAIUtil.FindTagInHierarchy(dataObject, tag), tag);
            return values == null ? null : string.Join("\\", values).ToUpperInvariant();
        }
    }
}
