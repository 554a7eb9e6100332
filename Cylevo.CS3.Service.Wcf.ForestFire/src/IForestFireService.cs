/*
 * Declares the WCF contract. Each method is an operation that clients call remotely, and the task,
 * weather, operation and population types in the signatures are sent over the wire. Changing a
 * signature therefore changes the contract that every client depends on.
 */
using System;
using System.ServiceModel;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ForestFire;
using Cylevo.CS3.Model.Operations;

namespace Cylevo.CS3.Service.Wcf.ForestFire
{
    [ServiceContract]
    public interface IForestFireService
    {
        [OperationContract]
        ForestFireTask CreateTask();

        [OperationContract]
        ForestFireTask ExecuteTask(ForestFireTask task);

        [OperationContract]
        ForestFireRequiredForces CalculateRequiredForcesAndEquipment(Weather.FireHazardClass fireHazardClass, ForestFireType forestFireType, double windSpeed, double area);

        [OperationContract]
        Operation[] PreparePreliminargOperationList(ForestFireTask forestFireTask, TimeSpan durationOperation);

	    [OperationContract]
	    AccidentZonePopulation[] EstimateAccidentZonePopulation(string zoneWkt, int coordSystemCode, DateTime accidentDateTime);
    }
}
