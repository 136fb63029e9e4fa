/*
 * Contract for background work: it runs an action under cancellation, or sends a SOAP request and
 * returns the response text, by default without SOAP 1.2 and with a 100,000 ms timeout.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralrivel.MobilePro.Core
{
    public interface IBackgroundingService
    {
        Task StartBackgroundTask(Action psysAction, CancellationTokenSource psysCancellationTokenSource, CancellationToken psysCancellationToken);
        Task<string> StartBackgroundSOAPRequest(string pstrRalrivelWebServerUrlInclSOAPEndpoint, string pstrRequestSoapBody, string pstrSOAPAction, bool pblnUseSOAP12 = false, string pstrResponseEnclosingSoapBodySubNode = "", int pintTimeoutInMilliSeconds = 100000);
    }
}
