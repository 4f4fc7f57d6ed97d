<%@ Page Language="C#" ContentType="text/plain" %>
<%@ Import Namespace="Viking" %>
<%@ Import Namespace="Viking.Xml" %><%
    XmlDocumentReader settings = new XmlDocumentReader(Server.MapPath("~/App_Data/Settings.xml"), "Settings");
    settings.DocumentUpdated += delegate { Response.Write("Settings.xml read\n"); };
    Response.Write("Host: " + settings.GetValue("/Settings/COMMUN/HOTE") + "\n");
    Response.Write("Port: " + settings.GetIntValue("/Settings/COMMUN/PortTCPServeur") + "\n");
    Response.Write("Secure: " + settings.GetBooleanValue("/Settings/COMMUN/Securise") + "\n");
    Response.Write("Proxy: '" + settings.GetValue("/Settings/COMMUN/Proxy") + "' " + settings.GetIntValue("/Settings/COMMUN/Proxy")
        + " " + settings.GetBooleanValue("/Settings/COMMUN/Proxy") + " (exists: " + settings.NodeExist("/Settings/COMMUN/Proxy") + ")\n");
    Response.Write("Log location: " + ConfigurationFacade.GetCurrent().Configuration.Log.Location + "\n");
%>
