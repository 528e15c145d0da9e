using System;

#pragma warning disable 1591

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class CONFIGURATION
    {

        private CONFIGURATIONINST iNSTField;
        private string pARTSField;
        private string cFGINFOField;
        private string cLIENTField;
        private string cOMPLETEField;
        private string cONSISTENTField;
        private byte kBBUILDField;
        private string kBNAMEField;
        private string kBPROFILEField;
        private string kBVERSIONField;
        private string lANGUAGEField;
        private string lANGUAGE_ISOField;
        private string nAMEField;
        private byte rOOT_NRField;
        private string sCEVERSIONField;

        public CONFIGURATIONINST INST
        {
            get
            {
                return this.iNSTField;
            }
            set
            {
                this.iNSTField = value;
            }
        }

        public string PARTS
        {
            get
            {
                return this.pARTSField;
            }
            set
            {
                this.pARTSField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CFGINFO
        {
            get
            {
                return this.cFGINFOField;
            }
            set
            {
                this.cFGINFOField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CLIENT
        {
            get
            {
                return this.cLIENTField;
            }
            set
            {
                this.cLIENTField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string COMPLETE
        {
            get
            {
                return this.cOMPLETEField;
            }
            set
            {
                this.cOMPLETEField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CONSISTENT
        {
            get
            {
                return this.cONSISTENTField;
            }
            set
            {
                this.cONSISTENTField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte KBBUILD
        {
            get
            {
                return this.kBBUILDField;
            }
            set
            {
                this.kBBUILDField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string KBNAME
        {
            get
            {
                return this.kBNAMEField;
            }
            set
            {
                this.kBNAMEField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string KBPROFILE
        {
            get
            {
                return this.kBPROFILEField;
            }
            set
            {
                this.kBPROFILEField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string KBVERSION
        {
            get
            {
                return this.kBVERSIONField;
            }
            set
            {
                this.kBVERSIONField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LANGUAGE
        {
            get
            {
                return this.lANGUAGEField;
            }
            set
            {
                this.lANGUAGEField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LANGUAGE_ISO
        {
            get
            {
                return this.lANGUAGE_ISOField;
            }
            set
            {
                this.lANGUAGE_ISOField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NAME
        {
            get
            {
                return this.nAMEField;
            }
            set
            {
                this.nAMEField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte ROOT_NR
        {
            get
            {
                return this.rOOT_NRField;
            }
            set
            {
                this.rOOT_NRField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SCEVERSION
        {
            get
            {
                return this.sCEVERSIONField;
            }
            set
            {
                this.sCEVERSIONField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class CONFIGURATIONINST
    {

        private CONFIGURATIONINSTCSTIC[] cSTICSField;
        private byte aUTHORField;
        private ushort cLASS_TYPEField;
        private string cOMPLETEField;
        private string cONSISTENTField;
        private byte nrField;
        private string oBJ_KEYField;
        private string oBJ_TXTField;
        private string oBJ_TYPEField;
        private decimal qTYField;
        private string uNITField;

        [System.Xml.Serialization.XmlArrayItemAttribute("CSTIC", IsNullable = false)]
        public CONFIGURATIONINSTCSTIC[] CSTICS
        {
            get
            {
                return this.cSTICSField;
            }
            set
            {
                this.cSTICSField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte AUTHOR
        {
            get
            {
                return this.aUTHORField;
            }
            set
            {
                this.aUTHORField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ushort CLASS_TYPE
        {
            get
            {
                return this.cLASS_TYPEField;
            }
            set
            {
                this.cLASS_TYPEField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string COMPLETE
        {
            get
            {
                return this.cOMPLETEField;
            }
            set
            {
                this.cOMPLETEField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CONSISTENT
        {
            get
            {
                return this.cONSISTENTField;
            }
            set
            {
                this.cONSISTENTField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte NR
        {
            get
            {
                return this.nrField;
            }
            set
            {
                this.nrField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OBJ_KEY
        {
            get
            {
                return this.oBJ_KEYField;
            }
            set
            {
                this.oBJ_KEYField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OBJ_TXT
        {
            get
            {
                return this.oBJ_TXTField;
            }
            set
            {
                this.oBJ_TXTField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OBJ_TYPE
        {
            get
            {
                return this.oBJ_TYPEField;
            }
            set
            {
                this.oBJ_TYPEField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal QTY
        {
            get
            {
                return this.qTYField;
            }
            set
            {
                this.qTYField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UNIT
        {
            get
            {
                return this.uNITField;
            }
            set
            {
                this.uNITField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class CONFIGURATIONINSTCSTIC
    {

        private byte aUTHORField;
        private string cHARCField;
        private string cHARC_TXTField;
        private string vALUEField;
        private string vALUE_TXTField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte AUTHOR
        {
            get
            {
                return this.aUTHORField;
            }
            set
            {
                this.aUTHORField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CHARC
        {
            get
            {
                return this.cHARCField;
            }
            set
            {
                this.cHARCField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CHARC_TXT
        {
            get
            {
                return this.cHARC_TXTField;
            }
            set
            {
                this.cHARC_TXTField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string VALUE
        {
            get
            {
                return this.vALUEField;
            }
            set
            {
                this.vALUEField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string VALUE_TXT
        {
            get
            {
                return this.vALUE_TXTField;
            }
            set
            {
                this.vALUE_TXTField = value;
            }
        }
    }
}
