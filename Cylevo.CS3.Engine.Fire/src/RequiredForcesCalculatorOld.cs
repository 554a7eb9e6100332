/*
 * Estimates, from a casualty count, a fire size and a radius, the personnel and equipment needed
 * for a fire response. The result is a new list of five operations, each carrying resource
 * amounts. Calculate turns a fire area into the diameter of a circle of that area and passes it to
 * CalculateD, which does all the work. CalculateD derives each count from the inputs or from
 * counts computed earlier in the same call, so the medical and firefighting figures feed the
 * reconnaissance figures further down. The class holds no state beyond one constant, so calls are
 * independent.
 */
namespace Cylevo.CS3.Engine.Fire
{
    using Cylevo.CS3.Model.Operations;
    using System;
    using System.Collections.Generic;

    public static class RequiredForcesCalculatorOld
    {
        /// <summary>
        /// Crew size per fire truck: the firefighter count is this times the truck count.
        /// </summary>
        private const int FIRE_EXTINGUISHING_UNIT = 6;

        /// <summary>
        /// Вычисляет силы и средства для пожаротушения.
        /// </summary>
        /// <param name="medicalLoss">
        /// Количество пострадавших.
        /// </param>
        /// <param name="straitArea">
        /// Площадь пожара.
        /// </param>
        /// <param name="radius">
        /// Поражения в метрах
        /// </param>
        /// <returns>
        /// Вычисленные силы и средства для пожаротушения.
        /// </returns>
        public static IList<Operation> Calculate(int medicalLoss, double straitArea, double radius)
        {
            // Diameter of a circle whose area is straitArea, d = 2·√(A/π); an area of about 314.16
            // gives d = 20.
            double d = 2 * Math.Sqrt(straitArea / Math.PI);
            return CalculateD(medicalLoss, d, radius);
        }

        /// <summary>
        /// Builds the operations in the order medical aid, firefighting, public order, search and
        /// rescue, utility-network repair. fireDiametr drives the firefighting counts and radius
        /// only the utility crews, while medicalLoss drives the medical, rescue-crew and bed
        /// counts.
        /// </summary>
        public static IList<Operation> CalculateD(int medicalLoss, double fireDiametr, double radius)
        {
            var ret = new List<Operation>();

            Operation op = new Operation
            {
                Amount = medicalLoss,
                Description = "Оказание медицинской помощи пострадавшим.",
                Name = "ПМП",
                Units = "чел",
            };

            // Ambulances grow by one per five casualties, and the +0.8 means zero casualties still
            // yields one (Round(0.8) = 1); 10 casualties give Round(2.8) = 3. Math.Round rounds
            // exact halves to even here and below.
            int S1 = (int)Math.Round(medicalLoss * 0.2 + 0.8);
            // First-aid crew is 2.5 per ambulance plus a half. For an odd S1 the sum is whole (S1
            // = 3 gives 8); for an even S1 it lands on a half and rounds to even, so S1 = 2 gives
            // Round(5.5) = 6 but S1 = 4 gives Round(10.5) = 10.
            int S2 = (int)Math.Round(S1 * 2.5 + 0.5);
            if (medicalLoss > 1)
            {
                if (S2 < 2)
                {
                    S2 = 2;
                }

                if (S1 == 0)
                {
                    S1 = 1;
                }
            }

            op.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = S1,
                Type = new ResourceType
                {
                    Description = "Количество автомобилей скорой медицинской помощи.",
                    Name = "Автомобили скорой медицинской помощи",
                    Units = "ед"
                }
            });

            op.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = S2,
                Type = new ResourceType
                {
                    Description = "Количество членов бригад первой медицинской помощи",
                    Name = "Член бригады первой медицинской помощи",
                    Units = "чел"
                }
            });

            // Specialised ambulances, about one per started 15 casualties. An exact multiple of 15
            // lands on a half and rounds to even: 10 gives Round(1.17) = 1, 15 gives Round(1.5) =
            // 2, 45 gives 4, and 0 gives Round(0.5) = 0.
            int S4 = (int)Math.Round(medicalLoss / 15d + 0.5);
            // Three specialist crew members per vehicle. S4 * 3 is whole, so the +0.5 always makes
            // a half that rounds to even: S4 = 1 gives 4, S4 = 2 gives 6, S4 = 0 gives 0.
            int S4B = (int)Math.Round(S4 * 3 + 0.5);
            op.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = S4,
                Type = new ResourceType
                {
                    Description = "Количество специализированных автомобилей скорой медицинской помощи при взрывах и пожарах",
                    Name = "Специализированные автомобили скорой медицинской помощи при взрывах и пожарах.",
                    Units = "ед"
                }
            });
            op.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = S4B,
                Type = new ResourceType
                {
                    Description = "Количество членов бригад специализированной медицинской помощи.",
                    Name = "Член бригады специализированной медицинской помощи",
                    Units = "чел"
                }
            });
            // One bed per casualty.
            op.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = medicalLoss,
                Type = new ResourceType
                {
                    Description = "Количество коек, в т.ч. специализированных.",
                    Name = "Койко-место",
                    Units = "шт"
                }
            });
            ret.Add(op);

            // Fire perimeter from the diameter.
            double PC = fireDiametr * Math.PI;
            // Fire trucks are one per started 50 units of perimeter, times 1.3, then pushed up by
            // the +0.5. Diameter 20 gives a perimeter of about 62.8, Ceiling = 2 and Round(3.1) =
            // 3 trucks. A zero diameter gives Round(0.5) = 0, which zeroes every count derived
            // from S5A.
            int S5A = (int)Math.Round((1.3 * Math.Ceiling(PC / 50)) + 0.5);

            Operation op12 = new Operation
            {
                Description = "Локализация и тушение пожара",
                Name = "Пожаротушение"
            };
            op12.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = S5A,
                Type = new ResourceType
                {
                    Description = "Количество пожарных автомобилей.",
                    Name = "Пожарный автомобиль.",
                    Units = "ед"
                }
            });
            int S5B = FIRE_EXTINGUISHING_UNIT * S5A;
            op12.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = S5B,
                Type = new ResourceType
                {
                    Description = "Член пожарного отделения.",
                    Name = "Пожарный",
                    Units = "чел"
                }
            });
            // Pumping units are a third of the trucks and never fewer than one; 3 trucks give
            // Round(1.6) = 2.
            int S5D = (int)Math.Round(S5A / 3d + 0.6);
            if (S5D < 1)
            {
                S5D = 1;
            }

            op12.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = S5D,
                Type = new ResourceType
                {
                    Description = "Количество cредств откачки воды.",
                    Name = "Средства откачки воды.",
                    Units = "ед"
                }
            });

            // Power generators are a fifth of the trucks and never fewer than one; 3 trucks give
            // Round(1.2) = 1.
            int S5E = (int)Math.Round(S5A / 5d + 0.6);
            if (S5E < 1L)
            {
                S5E = 1;
            }

            op12.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = S5E,
                Type = new ResourceType
                {
                    Description = "Количество электростанций",
                    Name = "Электростанции.",
                    Units = "ед"
                }
            });
            ret.Add(op12);
           
            // Public-order staff are 7 per started 100 firefighters, so 18 firefighters give 7 and
            // none give 0.
            int S5C = 7 * (int)Math.Ceiling((double)S5B / 100);

            Operation op14 = new Operation
            {
                Description = "Охрана общественного порядка.",
                Name = "Охрана общественного порядка"
            };
            op14.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = S5C,
                Type = new ResourceType
                {
                    Description = "Численность личного состава охраны общественного порядка.",
                    Name = "Охранник",
                    Units = "чел"
                }
            });
            ret.Add(op14);

            Operation op13 = new Operation
            {
                Description = "Поисково-спасательные работы.",
                Name = "Поисково-спасательные работы"
            };
            // Upper-floor rescue means are a quarter of the trucks, rounded up; 3 trucks give 1.
            double S6A = Math.Ceiling(0.25 * S5A);
            op13.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = (int)Math.Round(S6A),
                Type = new ResourceType
                {
                    Description = " Средства спасения людей с верхних этажей здания.",
                    Name = " Средства спасения людей с верхних этажей здания.",
                    Units = "ед"
                }
            });

            // Search-and-rescue crew is 5 per started 200 casualties with a floor of 12. Any count
            // up to 400 casualties yields 12, and 401 yields 15.
            int S6B = 5 * (int)Math.Ceiling(medicalLoss / 200d);
            if (S6B < 12)
            {
                S6B = 12;
            }

            op13.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = S6B,
                Type = new ResourceType
                {
                    Description = " Количество членов поисково-спасательных формирований.",
                    Name = "Член поисково-спасательного формирования.",
                    Units = "чел"
                }
            });
            // One rescue vehicle per five crew members, rounded up: 12 crew give 3.
            int S6C = (int)Math.Ceiling(S6B / 5d);
            op13.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = S6C,
                Type = new ResourceType
                {
                    Description = " Количество аварийно - спасательных машин.",
                    Name = "Аварийно - спасательные машина.",
                    Units = "ед"
                }
            });
            // Fixed team size, independent of the inputs.
            int S6D = 6; 
            op13.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = S6D,
                Type = new ResourceType
                {
                    Description = " Количество членов формирования СНЛК.",
                    Name = "Член формирования СНЛК.",
                    Units = "чел"
                }
            });


            // Total personnel of the earlier operations plus 8, so this block must come after the
            // medical, firefighting, public-order and rescue counts. With 10 casualties and
            // diameter 20 the sum is 8 + 4 + 18 + 7 + 12 + 6 + 8 = 63.
            int S7A = S2 + S4B + S5B + S5C + S6B + S6D + 8;
            // Reconnaissance staff are 3% of that total and never fewer than 8. A total of 63
            // gives Ceiling(1.89) = 2, which is raised to 8; the total must exceed 266 to go above
            // 8.
            int S7B = (int)Math.Ceiling(0.03 * S7A);
            if (S7B < 8)
            {
                S7B = 8;
            }

            op13.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = S7B,
                Type = new ResourceType
                {
                    Description = " Количество членов разведывательного формирования.",
                    Name = "Член разведывательного формирования.",
                    Units = "чел"
                }
            });

            // One reconnaissance vehicle per four scouts, rounded up: 8 scouts give 2.
            int S7C = (int)Math.Ceiling((double)S7B / 4);
            op13.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = S7C,
                Type = new ResourceType
                {
                    Description = "Средства разведки и СНЛК.",
                    Name = "Средства разведки и СНЛК.",
                    Units = "ед"
                }
            });
            ret.Add(op13);
           
            Operation op15 = new Operation
            {
                Description = "Ликвидации аварий на коммунально-энергетических сетях.",
                Name = "Ликвидации аварий на КЭС"
            };

            // Fixed coefficients used only in the S8A formula below.
            double MC = 10;
            int Q = 2;
            double K = 1.2;
            double K1 = 1;

            // Eight times the area of a circle of this radius, divided by a million, then pushed
            // up by the +0.5. Radius 100 gives about 0.25 + 0.5, so SB = 1; any radius above zero
            // gives at least 1, and zero gives 0.
            int SB = (int)Math.Round((8 * Math.PI * radius * radius / 1000000) + 0.5);
            // A radius above 10 gets at least 4, so radius 100 ends with SB = 4. The single &
            // evaluates both sides, which here only reads values.
            if (SB < 4 & radius > 10.0)
            {
                SB = 4;
            }

            // Total utility crew is 2 · 50 · SB · 1.2 · 1 / 10, which is 12 per unit of SB,
            // rounded up; SB = 4 gives 48.
            int S8A = (int)Math.Ceiling(Q * 50 * SB * K * K1 / MC);

            // The total is split into quarters, one per network crew, each rounded on its own; 48
            // gives 12 apiece. S8D, S8E and S8F repeat the same share.
            int S8B = (int)Math.Round((double)S8A/4);
            op15.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = S8B,
                Type = new ResourceType
                {
                    Description = "Количество членов аварийно-технической команды по электрическим сетям.",
                    Name = "Член аварийно-технической команды по электрическим сетям.",
                    Units = "чел"
                }
            });

            int S8D = (int)Math.Round((double)S8A / 4);
            op15.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = S8D,
                Type = new ResourceType
                {
                    Description = "Количество членов аварийно-технической команды по водопроводным и канализационным сетям.",
                    Name = "Член аварийно-технической команды по водопроводным и канализационным сетям.",
                    Units = "чел"
                }
            });

            int S8E = (int)Math.Round((double)S8A / 4);
            op15.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = S8E,
                Type = new ResourceType
                {
                    Description = "Количество членов аварийно-технической команды по газовым сетям.",
                    Name = "Член аварийно-технической команды по газовым сетям.",
                    Units = "чел"
                }
            });
            int S8F = (int)Math.Round((double)S8A / 4);
            op15.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = S8F,
                Type = new ResourceType
                {
                    Description = "Количество членов аварийно-технической команды по тепловым сетям.",
                    Name = "Член аварийно-технической команды по тепловым сетям.",
                    Units = "чел"
                }
            });

            // One vehicle, whatever the inputs.
            long S9 = 1;
            op15.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = S9,
                Type = new ResourceType
                {
                    Description = "Количество специальной техники аварийно-восстановительных бригад.",
                    Name = "Специальная техника аварийно-восстановительных бригад.",
                    Units = "ед"
                }
            });

            ret.Add(op15);
            return ret;
        }
    }
}
