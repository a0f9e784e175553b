/*
 * Turns the view code of an image into a display label. A type-wide table of code-to-label pairs
 * is deserialized once from an embedded XML resource. Calculate climbs from the given object to
 * its enclosing Image and reads the Code Value of the View Code Sequence item. It then looks that
 * code up in the table and localizes the label. The array overload evaluates only the interactive
 * data set.
 */
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Private.Viewing.Annotators;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

namespace Zentevik.RennoZo.Viewing.Annotators
{
  using Zentevik.PmsMip.Private.Interfaces.Utilities;
  using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models;

public class ObliqueInfo : AnnotatorCalculatorBase {

    // DICOM (0008,0100) Code Value
    private const uint CodeValueTag = 0x00080100;
    // DICOM (0054,0220) View Code Sequence
    private const uint ViewCodeSequenceTag = 0x00540220;

    private static ObliqueLabels labelDefinitions;

    /// <summary>
    /// Runs once per type before first use; a missing resource or malformed XML throws here and
    /// surfaces as a TypeInitializationException on any later use of the class.
    /// </summary>
    static ObliqueInfo() {
      XmlSerializer xmlSerializer = new XmlSerializer(typeof(ObliqueLabels));
      Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
      Stream stream = assembly.GetManifestResourceStream("Zentevik.RennoZo.Viewing.Annotators.ObliqueLabels.xml");
      labelDefinitions = (ObliqueLabels) xmlSerializer.Deserialize(stream);
      stream.Close();
    }

    public ObliqueInfo() {
      AddTag(CodeValueTag);
    }

    public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters) {
      string retLabel = "";

      // Walks up Parent links until an object of kind Image is found; a chain ending without one
      // leaves image null and the label empty.
      while (image != null && (!image.IsKindOfType("Image"))) {
        image = ((IHierarchicalDataObject)image).Parent; //retrieve the image
      }

      if (image != null) {
        IDataObject viewCodeItem = DAIUtil.GetDataObjectValue(image, ViewCodeSequenceTag, null);
        if (viewCodeItem != null) {
          string code = DAIUtil.GetStringValue(viewCodeItem, CodeValueTag);
          if (code != null) {
            string label = labelDefinitions[code];
            if (label != null) {
              string labelTag = "string.annotation." + label;
              string displayLabel = DisplayEnvironment.Instance.TextManager.GetText(labelTag);
              // The text ID is "string.annotation." plus the table label; a null or empty
              // translation falls back to the raw table label.
              retLabel = (string.IsNullOrEmpty(displayLabel)) ? label : displayLabel;
            }
          }
        }
      }
      return retLabel;
    }

    public override object[] Calculate(IDataObject[] images, IDataObject[] presentationStates, IVolume[] volumes, object[] parameters)
    {
      // If we are rendering multiple data sets, Modality will be tagged with its abreviation
      MultiDataViews = (images.Length > 1);

      object[] annoValues = null;
      // Interactive index
      int interactiveIndex = 0;
      if (parameters != null && parameters.Length > 0)
      {
        try
        {
          // The last parameter carries the interactive index; a non-numeric or non-string value
          // falls back to 0.
          interactiveIndex = int.Parse((string)parameters[parameters.Length - 1]);
        }
        catch
        {
          interactiveIndex = 0;
        }
      }

      // Only the entry at the interactive index is computed, as a one-element array; e.g. index 2
      // with three images gives Calculate(images[2], ...), while an index of 3 or more leaves the
      // result null.
      for(int i=0; i<images.Length; ++i)
      {
        // Only run the one that is needed
        if( i == interactiveIndex)
        {
          // Create it as a one point data
          annoValues = new object[1];
          annoValues[0] = Calculate(images[i],
                                    presentationStates[i],volumes[i],
                                    parameters);
        }
      }
      return annoValues;
    }

    #region ObliqueLabels class

    public class ObliqueLabels
    {
      [XmlElement("ObliqueLabel")]
      public ObliqueLabel[] Labels;

      private Hashtable labelsByCode;

      /// <summary>
      /// The code-to-value Hashtable is built on first access. A repeated Code makes Hashtable.Add
      /// throw ArgumentException, and an unknown code returns null, which Calculate treats as no
      /// label.
      /// </summary>
      public string this[string code] 
      {
        get 
        {
          if (labelsByCode == null) 
          {
            labelsByCode = new Hashtable();
            foreach (ObliqueLabel label in Labels) 
            {
              labelsByCode.Add(label.Code, label.Value);
            }
          }
          return (string)labelsByCode[code];
        }
      }
    }

    public class ObliqueLabel
    {
      [XmlAttribute("Code")]
      public string Code;
      [XmlAttribute("Value")]
      public string Value;
    }
    #endregion ObliqueLabels class

  }
}
