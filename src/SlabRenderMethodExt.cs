/*
 * Produces the name of the rendering method shown in a projection view, such as MIP or MinIP, as
 * annotation text. Only the volume path works: a missing presentation state, a non-null image or a
 * volume without a volume set each give an empty string. The volume set is streamed to a data
 * object when it supports that. The Modality property is then set from the first original image.
 * Finally the presentation state's scene is wrapped in a SceneModel whose view geometry and visual
 * model decide the text.
 */
using System;
using System.Text;

using Zentevik.PmsMip.Public.Viewing.Foundation.Types.Mathematical;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Private.Interfaces.Utilities;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Private.Viewing.Utilities;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.ResourceManager;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    public class SlabRenderMethodExt : AnnotatorCalculatorBase
    {
        #region ConstructorsAPI

        public const string EntryTagName = "SlabRenderMethodExt";
        public SlabRenderMethodExt() : base() { }

        #endregion

        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            string results = string.Empty;

            // A presentation state is required because the scene, and so the render method, is
            // read from it.
            if (presentationState == null) return results;

            StringBuilder sb = new StringBuilder();

            IDataObject series = image;
            IHierarchicalDataObject firstOriginalImage = null;

            // A non-null image returns the empty string immediately, before the volume is looked
            // at.
            if (image != null)
            {
                return results;
            }
            else if ((volume == null) || (volume.VolumeSet == null))
            {
                return results;
            }
            else
            {
                IVolumeSet volumeSet = volume.VolumeSet;

                // If the volume set cannot stream itself, series keeps the image's value, which is
                // null on this path, so the next check returns empty.
                IDataObjectStreamable dataObjectStreamable = volumeSet as IDataObjectStreamable;
                if (dataObjectStreamable != null)
                {
                    series = dataObjectStreamable.StreamToDataObject();
                }

                if (series == null)
                {
                    return results;
                }

                // This indexing and the Modality assignment below run before the try block.
                // Anything they throw reaches the caller instead of becoming an empty string.
                firstOriginalImage = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
            }

            // GetModality receives the null image and the first original image, and its result is
            // upper-cased and stored on the base class.
            Modality = AnnoUtil.GetModality(image, firstOriginalImage).ToUpper();

            // Calculate value.
            try
            {
                IDataObject scene = PresentationAspectUtil.GetScene(presentationState);
                if (scene != null)
                {
                    SceneModel sceneModel = DataObjectModelFactory.CreateInstance<SceneModel>(scene);
                    if (sceneModel != null)
                    {
                        ITextManager textManager = DisplayEnvironment.Instance.TextManager;

                        ViewGeometryModel viewGeometryModel = sceneModel.ViewGeometry;
                        var isProjectionFrame = false;
                        // Only a FrameGeometryModel whose Type is Projection gets a name; other
                        // frame types and other geometry models leave the builder empty.
                        if (viewGeometryModel is FrameGeometryModel)
                        {
                            FrameGeometryModel geometryModel = viewGeometryModel as FrameGeometryModel;

                            if (geometryModel.Type == FrameType.Projection)
                            {
                                isProjectionFrame = true;
                            }
                        }

                        if (isProjectionFrame)
                        {
                            VisualModel visualModel = sceneModel.Visual;

                            // The type checks run in order and the first match wins, so a visual
                            // model that matches two of these types gets the earlier name.
                            if (visualModel is MaximumIntensityProjectionModel)
                            {
                                // Each branch uses the text manager string when it is neither null
                                // nor empty, and otherwise the English default; for example, a
                                // missing mip text gives "MIP".
                                results = textManager.GetText("string.review.mode.mip");
                                if (string.IsNullOrEmpty(results))
                                {
                                    results = "MIP";
                                }
                            }
                            else if (visualModel is MinimumIntensityProjectionModel)
                            {
                                results = textManager.GetText("string.review.mode.minip");
                                if (string.IsNullOrEmpty(results))
                                {
                                    results = "MinIP";
                                }
                            }
                            else if (visualModel is ShadedOpacityBlendModel)
                            {
                                results = textManager.GetText("string.view.shadedopacityblend");
                                if (string.IsNullOrEmpty(results))
                                {
                                    results = "ShadedOpacityBlend";
                                }
                            }
                            else if (visualModel is OpacityBlendModel)
                            {
                                results = textManager.GetText("string.view.opacityblend");
                                if (string.IsNullOrEmpty(results))
                                {
                                    results = "OpacityBlend";
                                }
                            }
                            else if (visualModel is AverageIntensityProjectionModel)
                            {
                                // The average projection is looked up under the reformat text key,
                                // with "Average" only as the fallback.
                                results = textManager.GetText("string.view.reformat");
                                if (string.IsNullOrEmpty(results))
                                {
                                    results = "Average";
                                }
                            }
                            else if (visualModel is IsoSurfaceModel)
                            {
                                results = textManager.GetText("string.view.isosurface");
                                if (string.IsNullOrEmpty(results))
                                {
                                    results = "ISO";
                                }
                            }
                            else if (visualModel is SummedIntensityModel)
                            {
                                results = textManager.GetText("string.view.summedintensity");
                                if (string.IsNullOrEmpty(results))
                                {
                                    results = "Summed";
                                }
                            }
                            else
                            {
                                // An unlisted visual model gives empty text, the same as a view
                                // that is not a projection.
                                results = string.Empty;
                            }
                            sb.AppendFormat("{0}", results);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while reading the scene or its models returns empty text instead of
                // partial text.
                return string.Empty;
            }
            // The text collected in sb is returned; exceptions give an empty string.
            return sb.ToString();
        }
    }
}
