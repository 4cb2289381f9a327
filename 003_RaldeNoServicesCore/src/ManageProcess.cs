using System.Xml.Serialization;

namespace RaldeNo.Services.Core
{
    /// <summary>
    /// One entry of ManageProcesses.xml, with each property read from an XML attribute.
    /// DependentProcessName holds the ProcessName of the entry this one depends on.
    /// </summary>
    public class ManageProcess
    {
        [XmlAttribute]
        public bool IsWindowService { get; set; }

        [XmlAttribute]
        public string ServiceName { get; set; }

        [XmlAttribute]
        public string ProcessName { get; set; }
        
        [XmlAttribute]
        public string FileFullPath { get; set; }

        [XmlAttribute]
        public string DependentProcessName { get; set; }

        [XmlAttribute]
        public string Arguments { get; set; }

        /// <summary>
        /// Reinicia o serviço quando ele atingir o limite informado (Memória em KB)
        /// Default: 0 (Não reinicia)
        /// </summary>
        [XmlAttribute]
        public int RestartWhenReaches { get; set; }
    }
}
