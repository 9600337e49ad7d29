/*
 * Runs an asynchronous WS-Discovery probe over UDP for ONVIF NetworkVideoTransmitter devices as
 * soon as an instance is constructed, and logs the traffic to a trace file. Each progress event
 * appends the device's host authority, its listen URI and any name scope values to three lists,
 * which callers read through the count and index getters. The completion handler closes the client
 * and sets the finished flag, so callers poll IsDiscoveryFinished before relying on the lists.
 */
using System;
using System.ServiceModel.Discovery;
using System.Collections;
using System.Xml;
using System.Linq;
using System.ServiceModel;
using System.Diagnostics;

namespace WSdiscoveryMIX {
    
    public class Discoverer {
        DiscoveryClient discoveryClient;
        /// <summary>
        /// Filled independently, so counts and indices can differ: a device with no listen URI adds
        /// no address or service, and a device can add zero or several names.
        /// </summary>
        readonly ArrayList onvifDevAddr, onvifDevName, onvifDevService;
        bool bIsFinished;

        System.IO.FileStream myDebugLog;
        TextWriterTraceListener myListener;  

        public int GetOnvifAddrNum() {
            return (this.onvifDevAddr.Count);
        }
        public string GetOnvifAddr(int index) {
            return (this.onvifDevAddr[index].ToString());
        }
        public int GetOnvifNameNum() {
            return (this.onvifDevName.Count);
        }
        public string GetOnvifName(int index) {
            return (this.onvifDevName[index].ToString());
        }
        public int GetOnvifServiceNum() {
            return (this.onvifDevService.Count);
        }
        public string GetOnvifService(int index) {
            return (this.onvifDevService[index].ToString());
        }
        public bool IsDiscoveryFinished() {
            return (this.bIsFinished);
        }

        public Discoverer() {

            // FileMode.Create overwrites any earlier log in the current working directory.
            myDebugLog = new System.IO.FileStream(@".\myDebugLog.txt", System.IO.FileMode.Create );
            myListener = new TextWriterTraceListener(myDebugLog);

            Trace.Listeners.Add(myListener);
            // AutoFlush pushes each trace line to the file as it is written.
            Trace.AutoFlush = true;
            Trace.Indent();

            Trace.WriteLine("Discoverer() +");

            bIsFinished = false;
            this.onvifDevAddr = new ArrayList();
            this.onvifDevName = new ArrayList();
            this.onvifDevService = new ArrayList();

            // FindAsync returns at once, so the constructor finishes before any device is found.
            this.GoDiscovery();

        }
        /// <summary>
        /// Flushes and closes the log when the object is finalized.
        /// </summary>
        ~Discoverer() {
            Trace.Flush();
            myListener.Flush();
            myDebugLog.Close();
        }

        private void GoDiscovery() {

            this.discoveryClient = new DiscoveryClient(new UdpDiscoveryEndpoint(DiscoveryVersion.WSDiscoveryApril2005));
            this.discoveryClient.FindProgressChanged += this.OnFindProgressChanged;
            this.discoveryClient.FindCompleted += this.OnFindCompleted;
            FindCriteria criteria = new FindCriteria();
            criteria.ContractTypeNames.Add(new XmlQualifiedName("NetworkVideoTransmitter", "http://www.onvif.org/ver10/network/wsdl"));
            
            this.discoveryClient.FindAsync(criteria);
        }

        private void OnFindProgressChanged(object sender, FindProgressChangedEventArgs e) {

            Trace.WriteLine("OnFindProgressChanged() +");
            Trace.WriteLine(e.EndpointDiscoveryMetadata.Address.ToString());

            if (e.EndpointDiscoveryMetadata.ListenUris.Count > 0) {
                this.onvifDevAddr.Add(e.EndpointDiscoveryMetadata.ListenUris.ElementAt(e.EndpointDiscoveryMetadata.ListenUris.Count-1).Authority);
                this.onvifDevService.Add(e.EndpointDiscoveryMetadata.ListenUris.ElementAt(e.EndpointDiscoveryMetadata.ListenUris.Count-1));
            }

            for (int i=0; i< e.EndpointDiscoveryMetadata.Scopes.Count;i++) {
                Trace.WriteLine(e.EndpointDiscoveryMetadata.Scopes.ElementAt(i).ToString());
                if (e.EndpointDiscoveryMetadata.Scopes.ElementAt(i).Segments.Length >= 2 && e.EndpointDiscoveryMetadata.Scopes.ElementAt(i).Segments.ElementAt(e.EndpointDiscoveryMetadata.Scopes.ElementAt(i).Segments.Length - 2) == "name/") {
                    this.onvifDevName.Add(e.EndpointDiscoveryMetadata.Scopes.ElementAt(i).Segments.ElementAt(e.EndpointDiscoveryMetadata.Scopes.ElementAt(i).Segments.Length - 1));

                }
            }

            Trace.WriteLine("... ListenUris ...");
            for (int i=0; i<e.EndpointDiscoveryMetadata.ListenUris.Count;i++) {
                Trace.WriteLine(e.EndpointDiscoveryMetadata.ListenUris.ElementAt(i).ToString());
            }


        }

        private void OnFindCompleted(object sender, FindCompletedEventArgs e) {

            Trace.WriteLine("OnFindComplted() +");

            // After cancellation the client is not closed. Otherwise it is closed on error, or
            // when its channel is still open.
            if (!e.Cancelled) {
                if (e.Error != null) {
                    this.discoveryClient.Close();
                }
                else if (this.discoveryClient.InnerChannel.State == CommunicationState.Opened) {
                    this.discoveryClient.Close();
                }
            }
            this.discoveryClient = null;
            this.bIsFinished = true;
        }
    }

}
