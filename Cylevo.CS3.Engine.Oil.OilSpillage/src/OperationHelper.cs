/*
 * Merges resource lists from a set of operations into one entry per type name with the amounts
 * added, to build an operation's totals.
 */
using System.Linq;
using Cylevo.CS3.Model.Operations;
using System.Collections.Generic;

namespace Cylevo.CS3.Engine.Oil.OilSpillage
{
    public static class OperationHelper
    {
        public static List<ResourceAmount> SumResources(IEnumerable<Operation> operations)
        {
            // Operations with null lists are skipped, and only the given operations are read, not
            // their suboperations. Grouping is by Type.Name, so two types with the same name merge
            // and keep the first type object. Empty input gives an empty list.
            return operations.Where(operation => operation.Resources != null)
                .SelectMany(operation => operation.Resources)
                .GroupBy(resource => resource.Type.Name)
                .Select(group => new ResourceAmount
                {
                    Type = group.First().Type,
                    Amount = group.Sum(resource => resource.Amount),
                })
                .ToList();
        }

        public static List<ResourceAmount> SumForcesAndEquipment(IEnumerable<Operation> operations)
        {
            // Same merge as SumResources, applied to ForcesAndEquipment.
            return operations.Where(operation => operation.ForcesAndEquipment != null)
                .SelectMany(operation => operation.ForcesAndEquipment)
                .GroupBy(resource => resource.Type.Name)
                .Select(group => new ResourceAmount
                {
                    Type = group.First().Type,
                    Amount = group.Sum(resource => resource.Amount),
                })
                .ToList();
        }
    }
}
