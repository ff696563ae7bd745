namespace Common {
	using System;
	using System.IO;
	using System.Xml;
	using System.Resources;

	internal class XmlPathReader {
		private string data = "";

		public XmlPathReader() {
		}

		public string XmlText {
			get {
				return data;
			}
			set {
				data = value;
			}
		}

		public bool HasMatch(string xpath) {
			return (GetValues(xpath).Length != 0);
		}

		public int GetInt(string xpath) {
			return Convert.ToInt32(GetValue(xpath), System.Globalization.CultureInfo.InvariantCulture);
		}

		public string GetValue(string xpath) {
			string[] valueNodes = null;
			valueNodes = GetValues(xpath);

			// should only have one value
			if (valueNodes.Length != 1) {
				throw new XmlException(string.Empty);
			}
			return valueNodes[0];
		}

		public string[] GetValues(string xpath) {
			// check we have data
			if (data.Length == 0) {
				return new string[] {};
			}

			// format the xpath argument to search for
			string[] splitXpath = xpath.Split("/".ToCharArray());

			// create an array list for the matching data
			System.Collections.ArrayList dataArray = new System.Collections.ArrayList();
		
			// used to keep track of the number of elements
			int splitXpathSize = splitXpath.Length;
			int curIndex = 0;

			StringReader strReader = null;
			XmlTextReader reader = null;

			try {
				// read the element of the XML document looking for any that match
				strReader = new StringReader(data);
				reader = new XmlTextReader(strReader);
				reader.XmlResolver = null;

				// read the xml
				bool alreadyAdvanced = false;
				while (alreadyAdvanced || reader.Read()) {
					alreadyAdvanced = false;
					switch (reader.NodeType) {
						case XmlNodeType.Element:
							if (reader.Depth < curIndex) {
								curIndex = reader.Depth;
							}

							// if this is part of the match then check it out
							if (curIndex < splitXpath.Length) {
								if (reader.LocalName == splitXpath[curIndex] && reader.Depth == curIndex) {
									curIndex++;

									// if we have matched the entire xpath then add this to the return data
									if (curIndex == splitXpathSize) {
										dataArray.Add(reader.ReadInnerXml());
										alreadyAdvanced = true;
									}
								}
							}
							break;
					}
				}
			}
			finally {
				// remember to always clean up
				if (reader != null) {
					reader.Close();
				}
				if (strReader != null) {
					strReader.Close();
				}
			}

			// return the data
			return (string[])(dataArray.ToArray(typeof(string)));
		}
	}
}
