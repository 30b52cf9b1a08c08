/*
 * Loads a properties XML file into memory when constructed and lets callers read and set its
 * root's child elements by name. It writes the whole document back only when
 * SaveDictationProperties is called.
 */
using System;
using System.Xml.Linq;

namespace Zentevik.GALNENIA.SpeechExec.DictController
{
    /// <summary>
    /// A dictation's properties file: &lt;DictationProperties&gt;&lt;DictationID&gt;guid&lt;/DictationID&gt;
    /// &lt;State&gt;Finished&lt;/State&gt;...&lt;/DictationProperties&gt;, each property an element.
    /// </summary>
    public class DictationProperties
    {
        private readonly XDocument _Document;

        public DictationProperties(string filePath)
        {
            FilePath = filePath;
            _Document = XDocument.Load(filePath);
        }

        public string FilePath { get; }

        /// <summary>
        /// Throws when DictationID is missing or not a Guid.
        /// </summary>
        public Guid DictationID => Guid.Parse(this["DictationID"]);

        /// <summary>
        /// A missing State counts as Finished; names match ignoring case, and an unknown name
        /// throws.
        /// </summary>
        public enDictationState State => (enDictationState)Enum.Parse(typeof(enDictationState), this["State"] ?? nameof(enDictationState.Finished), true);

        public string this[string name]
        {
            // A missing element reads as null.
            get => (string)_Document.Root.Element(name);
            // Adds or replaces the element; setting null removes it.
            set => _Document.Root.SetElementValue(name, value);
        }

        public void SaveDictationProperties()
        {
            _Document.Save(FilePath);
        }
    }
}
