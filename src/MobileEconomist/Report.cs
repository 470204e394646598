/*
 * A named report holding a list of account strings, shaped for XmlSerializer. Name is written as
 * an XML attribute and Accounts as child elements. The parameterless constructor starts Accounts
 * as an empty list rather than null.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace MobileEconomist
{
    public class Report
    {
        private String _Name;
        private List<String> _Accounts;

        public Report()
        {
            _Accounts = new List<String>();
        }

        [XmlAttribute]
        public String Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        public List<String> Accounts
        {
            get { return _Accounts; }
            set { _Accounts = value; }
        }
    }
}
