/*
 * Builds a slice-position annotation of the form "[slice / count]", followed by bracketed bin
 * counters when the image carries them. For a 2D image it joins the results of a
 * FrameSliceNumberExt calculator and a header-less NumberOfSlicesExt calculator, both given the
 * same inputs. For a volume it takes the first original image and derives the position from the
 * presentation state's view geometry. In a MIP view with one particular orientation it shows a
 * rotation angle instead. Other 3D views get slice index and total from NmViewGeometryUtil, using
 * a cardiac or a general MPR routine depending on whether the viewer exposes a certain action.
 * GetBinNumber serves both paths.
 */
using System;
using System.Text;
using Zentevik.PmsMip.Private.Interfaces.Applications.Framework;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Private.Viewing.Display;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Private.Viewing.Utilities;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.IPDC;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.PmsMip.Public.Viewing.Foundation.GuiModels;
using Zentevik.PmsMip.Public.Viewing.Foundation.Types.Geometric;
using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models;
using Zentevik.RennoZo.Viewing.Utils;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Implements the functionality of an annotation calculator for calculating frame slice numbering
    /// with number of slices.
    /// </summary>
    public class FrameSliceNrAndNrOfSlicesExt : DicomValueCalculatorBase
    {
        /// <summary>
        /// EntryTagName
        /// </summary>
        public const string EntryTagName = "FrameSliceNrAndNrOfSlicesExt";

        #region PrivateMembers

        /// <summary>
        /// The two delegate calculators are created once in the constructor and reused on every
        /// Calculate call.
        /// </summary>
        private FrameSliceNumberExt frameSliceNumberCalculator;
        private NumberOfSlicesExt numberOfSlicesCalculator;
        /// <summary>
        /// Prefix printed before the MIP angle. It is filled from the text manager in the
        /// constructor and falls back to "Ang: " when the lookup gives null or empty.
        /// </summary>
        private string angleHeader = string.Empty;
        /// <summary>
        /// Allowed deviation for the angles returned by GetAnglesForMIP, used to decide whether the
        /// first two are close enough to -90 and 0.
        /// </summary>
        private double tolerance = 0.1;

        /// <summary>
        /// Gets or sets the angle header
        /// </summary>
        private string AngleHeader
        {
            get { return this.angleHeader; }
            set { this.angleHeader = value; }
        }

        #endregion PrivateMembers

        /// <summary>
        /// FrameSliceNrAndNrOfSlicesExt
        /// </summary>
        public FrameSliceNrAndNrOfSlicesExt()
        {
            this.frameSliceNumberCalculator = new FrameSliceNumberExt();
            this.numberOfSlicesCalculator = new NumberOfSlicesExt();
            // The header is turned off so the second half of "{0} / {1}" is only the count, not a
            // labelled value.
            this.numberOfSlicesCalculator.IncludeHeader = false;

            // The text is looked up once, at construction, so it stays fixed for the lifetime of
            // the instance.
            this.AngleHeader = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.angle");
            if (string.IsNullOrEmpty(this.angleHeader))
            {
                this.angleHeader = "Ang: ";
            }
        }

        /// <summary>
        /// Calculate frame Slice number for output tag
        /// </summary>
        /// <param name="image">image</param>
        /// <param name="presentationState">presentationState</param>
        /// <param name="volume">volume</param>
        /// <param name="parameters">parameters</param>
        /// <returns>Frame number with slices</returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            // The image takes precedence: when both an image and a volume are given, the volume is
            // not looked at.
            if (image != null)
            {
                StringBuilder result = new StringBuilder();

                // The casts need the delegate calculators to return a string or null; any other
                // object type makes the cast throw InvalidCastException.
                string frameSliceNum = (string)this.frameSliceNumberCalculator.Calculate(image, presentationState, volume, parameters);
                string numOfSlices = (string)this.numberOfSlicesCalculator.Calculate(image, presentationState, volume, parameters);
                // Example: slice "3" and count "40" give "[3 / 40]". Null results format as empty
                // text, giving "[ / ]".
                result.AppendFormat("[{0} / {1}]", frameSliceNum, numOfSlices);

                // Bin text is appended straight after the bracket with no separator, for example
                // "[3 / 40][2 / 8]".
                string binText = this.GetBinNumber(image);
                if (!string.IsNullOrEmpty(binText))
                {
                    result.AppendFormat("{0}", binText);
                }

                return result.ToString();
            }
            else if (volume != null)
            {
                // Without a volume set there is no original image to read, so nothing is shown.
                if (volume.VolumeSet == null)
                {
                    return null;
                }

                // The image is replaced by the volume's first original image. In the 3D report it
                // is used only for the bin numbers.
                image = CalculatorBase.GetFirstOriginalImage(volume);
                return this.FrameNumberReport3D(image, volume, presentationState);
            }

            return null;
        }

        /// <summary>
        /// Returns an empty string when the volume or presentation state is null, and angle text
        /// (or empty) for a MIP view. It returns null when the 2D annotator or viewer model is
        /// unavailable, and empty when the computed slice is out of range. Otherwise it returns "[n
        /// / total]" plus any bin text.
        /// </summary>
        private string FrameNumberReport3D(IDataObject image, IVolume volume, IDataObject presentationState)
        {
            StringBuilder result = new StringBuilder();
            IDataObject scene;
            SceneModel sceneModel;
            FrameGeometryModel geometryModel;
            {
                if (volume != null && presentationState != null)
                {
                    scene = PresentationAspectUtil.GetScene(presentationState);
                    sceneModel = DataObjectModelFactory.CreateInstance<SceneModel>(scene);
                    // The next line dereferences geometryModel, so the scene's view geometry must
                    // be a FrameGeometryModel.
                    geometryModel = sceneModel.ViewGeometry as FrameGeometryModel;

                    if (geometryModel.Type == FrameType.Mip3D)
                    {
                        double[] values = NmViewGeometryUtil.GetAnglesForMIP(geometryModel);
                        // The angle is shown only when the first angle is within 0.1 of -90 and
                        // the second within 0.1 of 0. For example, {-90.05, 0.02, 35.4} passes and
                        // prints "Ang: -35". Any other orientation leaves the result empty.
                        if (Math.Abs(values[0] + 90) < tolerance && Math.Abs(values[1]) < tolerance)
                        {
                            // The third angle is negated, then rounded to a whole number by N0
                            // using current-culture group separators.
                            result.AppendFormat("{0}{1:N0}", this.AngleHeader, -values[2]);
                        }
                    }
                    else
                    {
                        // The 2D annotator's container is the only route to the viewer model.
                        // Without it the annotation is null rather than empty.
                        ImageInfo2DAnnotator annotator = this.Annotator as ImageInfo2DAnnotator;
                        if (annotator == null)
                        {
                            return null;
                        }

                        ViewerModel viewerModel = ViewerModel.GetViewerModel(annotator.Container as IInitialize);
                        if (viewerModel == null)
                        {
                            return null;
                        }

                        // The presence of this GUI model action is what marks the view as cardiac
                        // MPR. The direct cast throws if the viewer does not implement
                        // IGuiModelProvider.
                        Zentevik.PmsMip.Public.Viewing.Foundation.GuiModels.Action bullsEyeAction = ((Zentevik.PmsMip.Public.Interfaces.Viewing.GuiModels.IGuiModelProvider)viewerModel.Viewer).GuiModels["action.presentation.orientation.sa"] as Zentevik.PmsMip.Public.Viewing.Foundation.GuiModels.Action;
                        bool isCardiacMpr = false;
                        if (bullsEyeAction != null)
                        {
                            isCardiacMpr = true;
                        }

                        int sliceNumGeo = 0;
                        int nSliceGeo = 0;

                        if (isCardiacMpr)
                        {
                            // Both helpers fill sliceNumGeo and nSliceGeo through ref. Both start
                            // at 0, so a pair the helper leaves untouched fails the range check
                            // below.
                            NmViewGeometryUtil.GetNumberOfFramesForCardiacMPR(volume, geometryModel, ref sliceNumGeo, ref nSliceGeo);
                        }
                        else
                        {
                            // The identity matrix stays in use whenever no registration
                            // transformation can be found along the checks below.
                            TransformationMatrix3d xfm = TransformationMatrix3d.Identity;

                            IGetApplicationContext getApplicationContext = viewerModel.Viewer as IGetApplicationContext;
                            if (getApplicationContext != null)
                            {
                                var admprContext = getApplicationContext.ApplicationContext;
                                if (admprContext != null)
                                {
                                    string unresampledImageFrameOfReference = ViewGeometryUtil.GetFrameOfReference(admprContext, volume);
                                    if (!string.IsNullOrEmpty(unresampledImageFrameOfReference))
                                    {
                                        string existingFrameOfReferenceUID = viewerModel.FrameOfReferenceUid;
                                        // Asks the registration service for a transformation
                                        // between the volume's frame of reference and the
                                        // viewer's; if none exists, the identity matrix is kept.
                                        ITransformation transformation = admprContext.VolumeContext.RegistrationService.GetTransformation(unresampledImageFrameOfReference, existingFrameOfReferenceUID);
                                        if (transformation != null)
                                        {
                                            xfm = transformation.TransformationMatrix;
                                        }
                                    }
                                }
                            }

                            NmViewGeometryUtil.GetNumberOfFramesForMPR(volume, geometryModel, xfm, ref sliceNumGeo, ref nSliceGeo);
                        }

                        // The slice must lie in 1..nSliceGeo. For example, 0 or 41 of 40 gives an
                        // empty string, and bin text is then skipped as well.
                        if (sliceNumGeo < 1 || sliceNumGeo > nSliceGeo)
                        {
                            return string.Empty;
                        }

                        result.AppendFormat("[{0} / {1}]", sliceNumGeo, nSliceGeo);

                        // This image is the first original image picked in Calculate, so bin
                        // numbers come from it and not from the displayed plane.
                        string binText = this.GetBinNumber(image);
                        if (!string.IsNullOrEmpty(binText))
                        {
                            result.AppendFormat("{0}", binText);
                        }
                    }
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Checks two attributes independently, and each one present adds "[bin / total]", where
        /// total is 0x00540071 read from the image's parent. Both present gives two pairs; neither
        /// gives an empty string. The image must be an IHierarchicalDataObject so that Parent can
        /// be read.
        /// </summary>
        private string GetBinNumber(IDataObject image)
        {
            StringBuilder result = new StringBuilder();
            if (image.HasAttribute(0x200110D9))
            {
                ushort binNumber = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt16Value(image, 0x200110D9);
                ushort numberOfBins = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt16Value((image as IHierarchicalDataObject).Parent, 0x00540071);
                // Example: bin 2 of 8 appends "[2 / 8]".
                result.AppendFormat("[{0} / {1}]", binNumber, numberOfBins);
            }
            // This is a separate if, not an else-if, so both pairs can appear together.
            if (image.HasAttribute(0x200110D6))
            {
                ushort binNumber = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt16Value(image, 0x200110D6);
                ushort numberOfBins = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt16Value((image as IHierarchicalDataObject).Parent, 0x00540071);
                result.AppendFormat("[{0} / {1}]", binNumber, numberOfBins);
            }
            return result.ToString();
        }
    }
}
