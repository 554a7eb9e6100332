/*
 * BleveTask variant adding an optional pressure that has no DataMember attribute.
 */
namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{
  public  class BleveExplosiveTask : BleveTask
    {
       public double? SafetyValvePresure { get; set; }
    }
}
