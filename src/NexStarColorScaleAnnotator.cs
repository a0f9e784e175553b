using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Private.Viewing.Annotators.ColorScale;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities;
using Zentevik.PmsMip.Private.Viewing.Annotators;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

namespace Zentevik.RennoZo.Viewing.Annotators {
    /// <summary>
    /// Colour scale annotator whose default control model is read once from an XML resource
    /// embedded in this assembly and shared by all instances.
    /// </summary>
    public class NexStarColorScaleAnnotator : ColorScaleAnnotator
    {
        /// <summary>
        /// Data Object that holds the default control model
        /// </summary>
        private static IDataObject defaultColorScaleControlModel = null;
        private static IDataDictionary viewingDictionary = null;
        //==========================================================================================
        //
        // Virtual Methods
        //
        //==========================================================================================
        //
        /// <summary>
        /// Gets the DataObject that encapsulates the default control model
        /// </summary>
        protected override IDataObject GetDefaultControlModel()
        {
            // The model is loaded on first use only; if loading yields null, the load is tried
            // again on the next call.
            if (defaultColorScaleControlModel == null)
            {
                // The dictionary must be set before loading, because the XML is parsed against it
                // and the copy below uses it too.
                viewingDictionary = ViewingDictionaryUtil.ViewingDictionary;
                defaultColorScaleControlModel = LoadColorscaleControlModel();
            }

            // Each caller gets a copy, so changes made by one viewer never reach the shared cached
            // model or other viewers.
            return DataItemsFactoryUtil.CopyDataObject(defaultColorScaleControlModel, viewingDictionary, null);
        }

        /// <summary>
        /// Loads Color scale control model from the embedded XML resource.
        /// </summary>
        private static IDataObject LoadColorscaleControlModel() {
            IDataObject loadedColorScaleControlModel = null;

            // Load Colorscale control model
            System.Reflection.Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            if (thisExe != null) {
                // get the stream for the default control model file
                using (System.IO.Stream file = thisExe.GetManifestResourceStream("Zentevik.RennoZo.Viewing.Annotators.ColorScaleControlModel.xml")) {
                    loadedColorScaleControlModel = StreamerUtil.ReadDataObjectFromXMLStream(file, viewingDictionary);
                }
            }
            return loadedColorScaleControlModel;
        }
    }
}
