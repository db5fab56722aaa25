/*
 * Holds one directory node's identity, network address details, status and endpoint list, and
 * picks an endpoint either as the default or by name. It is serializable, derives from
 * MarshalByRefObject so remoting passes it by reference, and registers Binding with the XML
 * serializer.
 */
using System;
using System.Collections.Generic;

namespace Velderen.Communications
{
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(Binding))]
    public class Node : MarshalByRefObject
    {
        private Guid _id;
        private string _name;
        private int _port;
        private bool _isDisabled;
        private EndPoint defaultEndPoint;
        private string _hostName;
        private string _ipAddress;
        private string _wsUrl;
        private NodeStatus _nodeStatus;
        private string _datumId;

        public string DatumId
        {
            get { return _datumId; }
            set { _datumId = value; }
        }

        public string IPAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }

        public EndPoint DefaultEndpoint
        {
            get { return defaultEndPoint; }
            set { defaultEndPoint = value; }
        }

        public Int32 Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public Boolean IsDisabled
        {
            get { return _isDisabled; }
            set { _isDisabled = value; }
        }

        public List<EndPoint> EndPoints
        {
            get { return _endPoints; }
            set { _endPoints = value; }
        }

        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public String HostName
        {
            get { return _hostName; }
            set { _hostName = value; }
        }
        public String WsUrl
        {
            get { return _wsUrl; }
            set { _wsUrl = value; }
        }

        public NodeStatus NodeStatus
        {
            get { return _nodeStatus; }
            set { _nodeStatus = value; }
        }

        /// <summary>
        /// Returns the explicit default when one is set, otherwise the sole endpoint if exactly one
        /// exists. With no default and zero or two endpoints, the result is null.
        /// </summary>
        public EndPoint GetDefaultEndPoint()
        {
            EndPoint defEndPoint = DefaultEndpoint;
            if (defEndPoint == null && EndPoints.Count == 1 ) {
                defEndPoint = EndPoints[0];
            }
            return defEndPoint;
        }
        /// <summary>
        /// Lowers and trims both names and returns the first match or null, so " Primary " finds an
        /// endpoint named "PRIMARY ". A null name throws, and so can an endpoint whose Name is
        /// null.
        /// </summary>
        public EndPoint GetEndpoint( string name ){
            EndPoint end = null;
            name = name.ToLower();
			end = EndPoints.Find(p => p.Name.ToLower().Trim() == name.Trim() );
            return end;
        }
    #region Variables
        /// <summary>
        /// Starts as an empty list so both lookup methods work on a fresh node. Assigning null
        /// through EndPoints makes them throw.
        /// </summary>
        private List<EndPoint> _endPoints = new List<EndPoint>(); 
        #endregion
    }
}
