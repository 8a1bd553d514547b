/*
 * Declares the WCF contract that BidirectionalBase implements and StartBidirectionalService
 * exposes on a named-pipe endpoint, so each operation here can be called remotely.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Rennetor.Bidirectional.Base
{
    /// <summary>
    /// Defines a service contract on this component.
    /// </summary>
    [ServiceContract(Namespace = "http://com.rennetor.bidirectional")]
    public interface IBidirectionalService
    {         
        [OperationContract]
        int setEquations(int nEquations, string[] names, string[] values);

        [OperationContract]
        List<string> exportModel2(string assocFileName);

        [OperationContract]
        List<string> exportModel3(string cadIdsFile, int needAllBodies);        

        [OperationContract]
        string getGeomUnit(int type);

        /// <summary>
        /// The only operation implemented in BidirectionalBase itself; it returns the stored
        /// _lastError text.
        /// </summary>
        [OperationContract]
        string getLastError();       

        [OperationContract]        
        int openModel(string model);

        [OperationContract]
        int saveModel(string filename);

        [OperationContract]
        int close();

        /// <summary>
        /// Not marked IsOneWay, so callers still wait for a reply.
        /// </summary>
        [OperationContract]
        void quit();
    }
}
