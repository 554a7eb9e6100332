/*
 * Estimates the staff and equipment needed to respond to a fire, from a casualty count, a burning
 * area and a radius. Calculate builds five Operation objects in a fixed order: medical aid,
 * firefighting, public-order patrol, search and rescue, and utility-network repair. Each one
 * carries ResourceAmount entries in ForcesAndEquipment, and all five are returned in a new list.
 * The counts chain together: the engine count derived from the area drives firefighters, pumps,
 * generators, guards and rescue tools; casualties drive medical and rescue staffing; and a sum of
 * earlier headcounts sizes the scouting team. The radius feeds only the repair teams.
 */
using System;
using System.Collections.Generic;
using Cylevo.CS3.Model.Operations;

namespace Cylevo.CS3.Engine.Fire
{
    public static class RequiredForcesCalculator
    {
        /// <summary>
        /// Firefighters per engine; for example, 17 engines give 102 firefighters.
        /// </summary>
        private const int FIRE_EXTINGUISHING_UNIT = 6;

        /// <summary>
        /// No input is validated. The worked example used below is medicalLoss = 10, straitArea ≈
        /// 31416 and radius = 1000. Math.Round uses its default midpoint-to-even rule throughout,
        /// so an exact .5 goes to the even neighbour.
        /// </summary>
        public static IList<Operation> Calculate(int medicalLoss, double straitArea, double radius)
        {
            // Diameter of a circle whose area is straitArea, 2·sqrt(A/π); 31416 gives 200. A
            // negative area makes this NaN, and casting NaN to int gives an unspecified value in
            // C#.
            var straitLen = 2 * Math.Sqrt(straitArea/Math.PI);

            var result = new List<Operation>();

            #region Assistance Medical of Aid Operation
            // Only this operation sets Amount on the Operation itself, to the casualty count.
            var assistMedicalOfAid = new Operation
            {
                Amount = medicalLoss,
                Description = "Оказание медицинской помощи пострадавшим.",
                Name = "ПМП",
                Units = "чел"
            };

            // About one ambulance per five casualties, rounded: 10 gives round(2.8) = 3, and 0
            // gives round(0.8) = 1.
            var carAmbulanceQuantity = (int)Math.Round(medicalLoss * 0.2 + 0.8);
            // About 2.5 members per ambulance: 3 ambulances give 8.0, so 8, and 2 give 5.5, which
            // rounds to the even 6.
            var medicalBrigadeMemberQuantity = (int)Math.Round(carAmbulanceQuantity * 2.5 + 0.5);

            // The minimums apply only with more than one casualty; with 0 or 1 casualties the
            // computed values stand.
            if (medicalLoss > 1)
            {
                if (medicalBrigadeMemberQuantity < 2)
                {
                    medicalBrigadeMemberQuantity = 2;
                }
                if (carAmbulanceQuantity == 0)
                {
                    carAmbulanceQuantity = 1;
                }
            }

            assistMedicalOfAid.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = carAmbulanceQuantity,
                Type = new ResourceType
                {
                    Description = "Количество автомобилей скорой медицинской помощи.",
                    Name = "Автомобили скорой медицинской помощи",
                    Units = "ед"
                }
            });

            assistMedicalOfAid.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = medicalBrigadeMemberQuantity,
                Type = new ResourceType
                {
                    Description = "Количество членов бригад первой медицинской помощи",
                    Name = "Член бригады первой медицинской помощи",
                    Units = "чел"

                }
            });


            // One specialised ambulance per 15 casualties, rounded: 10 gives round(1.17) = 1, and
            // 0 gives round(0.5) = 0.
            var spezialisedAmbulanceQuantity = (int)Math.Round(medicalLoss / 15.0 + 0.5);
            // 3n + 0.5 is always an exact midpoint, so the result is 3n + 1 when 3n is odd and 3n
            // when it is even: 1 gives 4, 2 gives 6, 3 gives 10.
            var specializedMedicalBrigadeMemberQuantity = (int)Math.Round(spezialisedAmbulanceQuantity * 3 + 0.5);
            
            assistMedicalOfAid.ForcesAndEquipment.Add(new ResourceAmount()
            {
                Amount = spezialisedAmbulanceQuantity,
                Type = new ResourceType()
                {
                    Description = "Количество специализированных автомобилей скорой медицинской помощи при взрывах и пожарах",
                    Name = "Специализированные автомобили скорой медицинской помощи при взрывах и пожарах.",
                    Units = "ед"
                }
            });

            assistMedicalOfAid.ForcesAndEquipment.Add(new ResourceAmount()
            {
                Amount = specializedMedicalBrigadeMemberQuantity,
                Type = new ResourceType()
                {
                    Description = "Количество членов бригад специализированной медицинской помощи.",
                    Name = "Член бригады специализированной медицинской помощи",
                    Units = "чел"

                }
            });

            // One bed per casualty.
            assistMedicalOfAid.ForcesAndEquipment.Add(new ResourceAmount()
            {
                Amount = medicalLoss,
                Type = new ResourceType()
                {
                    Description = "Количество коек, в т.ч. специализированных.",
                    Name = "Койко-место",
                    Units = "шт"

                }
            });


            result.Add(assistMedicalOfAid);
            #endregion

            #region Firefight Operation

            // Circumference of that circle, π times the diameter; 200 gives about 628.3.
            var permiter = straitLen * Math.PI;
            var pojFactorVal = 1.3;
            // One unit per started 50 of perimeter, scaled by 1.3 and rounded: ceil(628.3/50) =
            // 13, and 1.3·13 + 0.5 = 17.4 rounds to 17. A zero area gives ceil(0) = 0 and
            // round(0.5) = 0 engines.
            var fireEngines = (int)Math.Round(pojFactorVal * Math.Ceiling(permiter/50.0) + 0.5);

            var fireFighterOperation = new Operation
            {
                Description = "Локализация и тушение пожара",
                Name = "Пожаротушение",
            };


            fireFighterOperation.ForcesAndEquipment.Add(new ResourceAmount()
            {
                Amount = fireEngines,
                Type = new ResourceType()
                {
                    Description = "Количество пожарных автомобилей.",
                    Name = "Пожарный автомобиль.",
                    Units = "ед"
                }
            });

            var fireBrigadeMembers = FIRE_EXTINGUISHING_UNIT * fireEngines;
            fireFighterOperation.ForcesAndEquipment.Add(new ResourceAmount()
            {
                Amount = fireBrigadeMembers,
                Type = new ResourceType()
                {
                    Description = "Член пожарного отделения.",
                    Name = "Пожарный",
                    Units = "чел"
                }
            });

            // About a third of the engines: 17 gives round(6.27) = 6. Zero engines still give
            // round(0.6) = 1, and the clamp keeps the result at least 1.
            var waterPumpingMeans = (int)Math.Round(fireEngines / 3.0 + 0.6);
            if (waterPumpingMeans < 1)
            {
                waterPumpingMeans = 1;
            }
            fireFighterOperation.ForcesAndEquipment.Add(new ResourceAmount()
            {
                Amount = waterPumpingMeans,
                Type = new ResourceType()
                {
                    Description = "Количество cредств откачки воды.",
                    Name = "Средства откачки воды.",
                    Units = "ед"
                }
            });

            // About a fifth of the engines, at least 1: 17 gives round(4.0) = 4.
            var electricGeneratorsQuantity = (int)Math.Round(fireEngines / 5.0 + 0.6);
            if (electricGeneratorsQuantity < 1)
            {
                electricGeneratorsQuantity = 1;
            }
            fireFighterOperation.ForcesAndEquipment.Add(new ResourceAmount()
            {
                Amount = electricGeneratorsQuantity,
                Type = new ResourceType()
                {
                    Description = "Количество электростанций",
                    Name = "Электростанции.",
                    Units = "ед"
                }
            });

            result.Add(fireFighterOperation);
            #endregion

            #region Order Patroling Operation

            // Seven guards per started 100 firefighters: 102 gives ceil(1.02) = 2, so 14 guards.
            // Zero firefighters give 0 guards.
            var securityForceQuantity = 7 * (int)Math.Ceiling(fireBrigadeMembers/100.0);
            var orderPatrollingOperation = new Operation
            {
                Description = "Охрана общественного порядка.",
                Name = "Охрана общественного порядка"
            };

            orderPatrollingOperation.ForcesAndEquipment.Add(new ResourceAmount()
            {
                Amount = securityForceQuantity,
                Type = new ResourceType()
                {
                    Description = "Численность личного состава охраны общественного порядка.",
                    Name = "Охранник",
                    Units = "чел"
                }
            });

            result.Add(orderPatrollingOperation);
            #endregion

            #region SAR Operation

            var searchAndRescueOperation = new Operation()
            {
                Description = "Поисково-спасательные работы.",
                Name = "Поисково-спасательные работы"
            };

            // One tool per started four engines: 17 gives ceil(4.25) = 5.
            var highLevelPeopleRescueTools = (int)Math.Ceiling(0.25*fireEngines);

            searchAndRescueOperation.ForcesAndEquipment.Add(new ResourceAmount()
            {
                Amount = highLevelPeopleRescueTools,
                Type = new ResourceType()
                {
                    Description = " Средства спасения людей с верхних этажей здания.",
                    Name = " Средства спасения людей с верхних этажей здания.",
                    Units = "ед"
                }
            });

            // Five members per started 200 casualties, raised to at least 12. The value exceeds 12
            // only above 400 casualties; 401 gives 15.
            var srMembersQuantity = 5 * (int)Math.Ceiling(medicalLoss / 200.0);
            if (srMembersQuantity < 12)
            {
                srMembersQuantity = 12;
            }

            searchAndRescueOperation.ForcesAndEquipment.Add(new ResourceAmount()
            {
                Amount = srMembersQuantity,
                Type = new ResourceType()
                {
                    Description = " Количество членов поисково-спасательных формирований.",
                    Name = "Член поисково-спасательного формирования.",
                    Units = "чел"
                }
            });

            // One vehicle per started five members: 12 gives 3.
            var rescueAutomobiles = (int)Math.Ceiling(srMembersQuantity / 5.0);

            searchAndRescueOperation.ForcesAndEquipment.Add(new ResourceAmount()
            {
                Amount = rescueAutomobiles,
                Type = new ResourceType()
                {
                    Description = " Количество аварийно - спасательных машин.",
                    Name = "Аварийно - спасательные машина.",
                    Units = "ед"
                }
            });

            // Fixed count, independent of the inputs.
            var sNLparticipants = 6;

            searchAndRescueOperation.ForcesAndEquipment.Add(new ResourceAmount()
            {
                Amount = sNLparticipants,
                Type = new ResourceType()
                {
                    Description = " Количество членов формирования СНЛК.",
                    Name = "Член формирования СНЛК.",
                    Units = "чел"
                }
            });

            // Sums the medical, specialised medical, fire, security, rescue and fixed-size
            // headcounts, plus 8. In the example this is 8 + 4 + 102 + 14 + 12 + 6 + 8 = 154.
            var scoutingExplorationMembersQuantity = medicalBrigadeMemberQuantity + specializedMedicalBrigadeMemberQuantity + fireBrigadeMembers +
                                                     securityForceQuantity + +srMembersQuantity + sNLparticipants + 8;

            // 3 % of that sum, rounded up and at least 8: 154 gives ceil(4.62) = 5, which is
            // raised to 8. The value exceeds 8 only when the sum is above 266.
            var scoutingExplorationMembers = (int) Math.Ceiling(0.03*scoutingExplorationMembersQuantity);

            if (scoutingExplorationMembers < 8)
            {
                scoutingExplorationMembers = 8;
            }
            
            searchAndRescueOperation.ForcesAndEquipment.Add(new ResourceAmount()
            {
                Amount = scoutingExplorationMembers,
                Type = new ResourceType()
                {
                    Description = " Количество членов разведывательного формирования.",
                    Name = "Член разведывательного формирования.",
                    Units = "чел"
                }
            });

            // One unit per started four scouts: 8 gives 2.
            var sNLCquipment = (int) Math.Ceiling(scoutingExplorationMembers/4.0);

            searchAndRescueOperation.ForcesAndEquipment.Add(new ResourceAmount()
            {
                Amount = sNLCquipment,
                Type = new ResourceType()
                {
                    Description = "Средства разведки и СНЛК.",
                    Name = "Средства разведки и СНЛК.",
                    Units = "ед"
                }
            });

            result.Add(searchAndRescueOperation);
            #endregion


            // 3.5.3.4. Определение требуемых сил и средств для ликвидации аварий на коммунально-энергетических сетях
            #region KES Operation

            var elOperation = new Operation()
            {
                Description = "Ликвидации аварий на коммунально-энергетических сетях.",
                Name = "Ликвидации аварий на КЭС",
            };

            var AverageLifetimeEnergetics = 10; //годы
            var FailuresPerKM = 2; // На 1км перекладываемой сети
            // These fixed factors enter only the NecessaryNumberRepairsALL total below.
            double averageStrait = 1.2;
            double k5 = 1.0;

            // Computes 8·π·r²/10^6, then rounds. Radius 1000 gives 25.13 + 0.5, so 26; radius 300
            // gives 2.76, so 3, which is raised to 4 below. Radius 0 gives round(0.5) = 0.
            int NecessaryNumberRepairs = (int)Math.Round(8 * Math.PI * radius * radius / 1000000 + 0.5);
            // The minimum of 4 applies only for a radius above 10, so a small radius keeps its
            // rounded value: 0 at radius 0 and 1 just above it.
            if (NecessaryNumberRepairs < 4 && radius > 10)
            {
                NecessaryNumberRepairs = 4;
            }

            // With the fixed factors this is ceil(2·50·N·1.2·1.0/10), about 12 per repair: 26
            // gives 312, and 4 gives 48.
            int NecessaryNumberRepairsALL = (int)Math.Ceiling(FailuresPerKM * 50 * NecessaryNumberRepairs * averageStrait * k5 / AverageLifetimeEnergetics);

            // Each of the four network teams gets a quarter of the total, computed identically, so
            // all four amounts are equal: 312 gives 78, and 48 gives 12.
            int NecessaryNumberRepairsEl = (int)Math.Round(( NecessaryNumberRepairsALL / 4.0));
            
            elOperation.ForcesAndEquipment.Add(new ResourceAmount()
            {
                Amount = NecessaryNumberRepairsEl,
                Type = new ResourceType()
                {
                    Description = "Количество членов аварийно-технической команды по электрическим сетям.",
                    Name = "Член аварийно-технической команды по электрическим сетям.",
                    Units = "чел"
                }
            });
           
            int NecessaryNumberRepairsWater = (int)Math.Round(NecessaryNumberRepairsALL / 4.0);
            
            elOperation.ForcesAndEquipment.Add(new ResourceAmount()
            {
                Amount = NecessaryNumberRepairsWater,
                Type = new ResourceType()
                {
                    Description = "Количество членов аварийно-технической команды по водопроводным и канализационным сетям.",
                    Name = "Член аварийно-технической команды по водопроводным и канализационным сетям.",
                    Units = "чел"
                }
            });

            int NecessaryNumberRepairsGas = (int)Math.Round(NecessaryNumberRepairsALL / 4.0);
            
            elOperation.ForcesAndEquipment.Add(new ResourceAmount()
            {
                Amount = NecessaryNumberRepairsGas,
                Type = new ResourceType()
                {
                    Description = "Количество членов аварийно-технической команды по газовым сетям.",
                    Name = "Член аварийно-технической команды по газовым сетям.",
                    Units = "чел"
                }
            });

            int NecessaryNumberRepairsHeat = (int)Math.Round(NecessaryNumberRepairsALL / 4.0);
            
            elOperation.ForcesAndEquipment.Add(new ResourceAmount()
            {
                Amount = NecessaryNumberRepairsHeat,
                Type = new ResourceType()
                {
                    Description = "Количество членов аварийно-технической команды по тепловым сетям.",
                    Name = "Член аварийно-технической команды по тепловым сетям.",
                    Units = "чел"
                }
            });
            
            // Fixed at one, independent of the inputs.
            long CountMachine = 1;
            
            elOperation.ForcesAndEquipment.Add(new ResourceAmount()
            {
                Amount = CountMachine,
                Type = new ResourceType()
                {
                    Description = "Количество специальной техники аварийно-восстановительных бригад.",
                    Name = "Специальная техника аварийно-восстановительных бригад.",
                    Units = "ед"
                }
            });
            
            result.Add(elOperation);

            #endregion
            // A new list is built on each call; it holds five operations in the order they were
            // added above.
            return result;
        }

    }
}
