using System;
using System.Web;
using System.Web.Caching;
using System.Xml;
using System.Xml.XPath;

namespace Viking.Xml
{
	/// <summary>
	/// Ouvre un fichier XML et garde le résultat en cache.
	/// Le passage d'un chemin de fichier à cette classe régit un comportement ds la classe.
	/// En effet, on considère qu'il n'y aura pas de modification importante sur ces fichiers
	/// pouvant demander un retraitement, une redéclaration de libellé, la création de procédures
	/// sur de nouveaux composant, etc...
	/// </summary>
	/// <example>
	/// Utilisation de la classe:
	/// <code>
	/// XmlDocumentReader xtx=new XmlDocumentReader(Server.MapPath("~/App_Data/Settings.xml"), "Settings");
	/// int por=xtx.GetIntValue("/Settings/COMMUN/PortTCPServeur");
	/// string hote=xtx.GetValue("/Settings/COMMUN/HOTE");
	/// </code>
	/// </example>
	public class XmlDocumentReader
	{
		public delegate void UpdatedDelegate(object sender,EventArgs args);
		public event UpdatedDelegate DocumentUpdated;

		private string path="";
		private string cacheKey="";
		private XmlDocument xd=null;

        /// <summary>
        /// Initialise une nouvelle instance du type <see cref="XmlDocumentReader"/> .
        /// </summary>
        /// <param name="path">chemin du document source</param>
        /// <param name="cacheKey">clé de gestion du cache .Net</param>
		public XmlDocumentReader(string path,string cacheKey)
		{
			this.path=path;
			this.cacheKey=cacheKey;
			this.DocumentUpdated=null;
		}

		/// <summary>
		/// Le document mis en cache.
		/// </summary>
		public XmlDocument Document
		{
			get
			{
				// Needs a live HTTP request, because HttpContext.Current is null outside one. The
				// xd field is overwritten on every access.
				xd=HttpContext.Current.Cache[cacheKey] as XmlDocument;
				if(xd==null) {
					xd =new XmlDocument();
                    // With a null resolver, external DTDs and entities are never fetched while
                    // loading.
                    xd.XmlResolver = null;
                    xd.Load(path);
                    // Fires on every reload, including the first load, before the document is put
                    // back in the cache.
                    if (DocumentUpdated != null) DocumentUpdated(this, new EventArgs());

                    const double CACHE_LIFETIME = 10.0;
                    // The entry is dropped when the file changes or 10 minutes after insertion,
                    // whichever comes first. TimeSpan.Zero turns sliding expiration off.
                    HttpContext.Current.Cache.Insert(
                        cacheKey,
                        xd,
                        new CacheDependency(path), 
                        System.DateTime.Now.AddMinutes(CACHE_LIFETIME), 
                        TimeSpan.Zero);
				}
				return xd;
			}
		}

        /// <summary>
        /// Détermine si le noeud existe.
        /// </summary>
        /// <param name="elementPath">Le chemin XPath.</param>
        /// <returns>
        /// 	<c>true</c> si le noeud existe ; sinon, <c>false</c>.
        /// </returns>
        /// <example><code>if(reader.NodeExist("/root/product/brand[@name='ABC']") { ... }</code></example>
        public bool NodeExist(string elementPath)
        {
            XPathNavigator navigator = this.Document.CreateNavigator();
            XPathNodeIterator nodes = navigator.Select(elementPath);

            // True when the XPath selects at least one node.
            return nodes.MoveNext();
        }

        /// <summary>
        /// Récupère la valeur texte d'un élément du fichier XML.
        /// </summary>
        /// <param name="elementPath">le chemin de l'élément à récupérer dans le XML</param>
        /// <returns>La valeur de l'élément recherché ou une chaîne vide</returns>
		public string GetValue(string elementPath)
		{
			string val="";
			XPathNavigator navigator=this.Document.CreateNavigator();
			XPathNodeIterator nodes=navigator.Select(elementPath);
            // Only the first match is used. For an element, Value is the concatenated text of all
            // its descendants.
            if (nodes.MoveNext()) val = nodes.Current.Value;
			return val;
		}

        /// <summary>
        /// Lit la valeur d'un nœud en tant que valeur booléenne.
        /// </summary>
        /// <param name="elementPath">Chemin XPath.</param>
        /// <returns>La valeur booléenne lue ou <c>false</c></returns>
        public bool GetBooleanValue(string elementPath)
        {
            string val = this.GetValue(elementPath);
            bool result = false;

            // Accepts only "true" or "false" in any case. "1", an empty value or a missing node
            // all give false.
            bool.TryParse(val, out result);

            return result;
        }

        /// <summary>
        /// Récupère une valeur entière à partir d'un chemin XPath.
        /// </summary>
        /// <param name="elementPath">le chemin de l'élément à extraire dans le ficheir XML</param>
        /// <returns>La valeur de l'élément recherché ou 0</returns>
        public int GetIntValue(string elementPath)
        {
            string val = this.GetValue(elementPath);
            int result=0;

            // A missing node, non-numeric text or a value outside the Int32 range gives 0.
            int.TryParse(val, out result);

            return result;
        }
	}

}
