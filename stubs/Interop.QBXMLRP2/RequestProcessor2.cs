// Stand-in for QuickBooks' request processor (the COM interop Interop.QBXMLRP2): QuickBooks is a host
// program that can't run here. It holds only what TeltaLia calls. ProcessSubscription answers the
// subscription requests and keeps the subscriptions in a file under the user's local application data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Interop.QBXMLRP2
{
    public enum QBXMLRPConnectionType
    {
        localQBD
    }

    public interface RequestProcessor2
    {
        void OpenConnection2(string appID, string appName, QBXMLRPConnectionType connPref);
        string ProcessSubscription(string inputRequest);
        void CloseConnection();
    }

    public class RequestProcessor2Class : RequestProcessor2
    {
        private static readonly string StorePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QBXMLRP2", "subscriptions.txt");

        public void OpenConnection2(string appID, string appName, QBXMLRPConnectionType connPref)
        {
        }

        public void CloseConnection()
        {
        }

        /// <summary>
        /// Adds or deletes a subscription, one line "subscriber type" in the store, and answers its ...Rs element
        /// </summary>
        public string ProcessSubscription(string inputRequest)
        {
            XmlDocument request = new XmlDocument();
            request.LoadXml(inputRequest);
            XmlElement rq = (XmlElement)request.SelectSingleNode("/QBXML/QBXMLSubscriptionMsgsRq/*");
            string subscriber = rq.SelectSingleNode(".//SubscriberID").InnerText;
            List<string> subscriptions = File.Exists(StorePath) ? new List<string>(File.ReadAllLines(StorePath)) : new List<string>();
            string statusCode = "0";
            string statusMessage = "Status OK";
            if (rq.Name == "SubscriptionDelRq")
            {
                subscriptions.Remove(subscriber + " " + rq["SubscriptionType"].InnerText);
            }
            else
            {
                string subscription = subscriber + " " + rq.Name.Replace("EventSubscriptionAddRq", "");
                if (subscriptions.Contains(subscription))
                {
                    statusCode = "3180";
                    statusMessage = "The subscription already exists";
                }
                else
                {
                    subscriptions.Add(subscription);
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
            File.WriteAllLines(StorePath, subscriptions);

            XmlDocument response = new XmlDocument();
            XmlElement rs = response.CreateElement(rq.Name.Substring(0, rq.Name.Length - 2) + "Rs");
            rs.SetAttribute("statusCode", statusCode);
            rs.SetAttribute("statusSeverity", statusCode == "0" ? "Info" : "Warn");
            rs.SetAttribute("statusMessage", statusMessage);
            response.AppendChild(response.CreateElement("QBXML"))
                .AppendChild(response.CreateElement("QBXMLSubscriptionMsgsRs")).AppendChild(rs);
            return response.OuterXml;
        }
    }
}
