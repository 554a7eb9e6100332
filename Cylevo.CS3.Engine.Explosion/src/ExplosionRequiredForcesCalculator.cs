/*
 * Estimates the rescue staff and equipment needed after an explosion. It turns rubble volume and
 * area, buried protective structures and the injured count into per-operation resource amounts on
 * a RequiredForce. Calculate reads the weather and shift settings and converts the site point to
 * WGS84 when needed. It then multiplies a darkness factor, taken from sunrise and sunset over the
 * work window, by a temperature factor averaged over weather-service samples. Their product scales
 * the mechanized deblocking, driveway clearing and accident crews, while medical and opening
 * figures use fixed ratios. Later totals read earlier lists by index, so the order of the Add
 * calls matters.
 */
namespace Cylevo.CS3.Engine.Explosion 
{
 using System;
 using System.Collections.Generic;
 using System.Diagnostics;
 using System.Globalization;
 using System.ServiceModel;
 using Common.Services;
 using Configurations;
 using InterMap.Geometry;
 using Model.Common;
 using Model.Explosion;
 using Model.Operations;

 /// <summary>
 ///   Калькулятор для обеспечения ЭВ при проведении СДНиАСР после взрывов.
 /// </summary>
 public static class ExplosionRequiredForcesCalculator
 {
  /// <summary>
  ///   Количество единиц техники необходимой для ликвидации мех. группой СДНиАСР 1км3.
  /// </summary>
  private const double LABOR_CONTENT = 1.8; // (чел./час)/м³.

  /// <summary>
  ///   Удельный вес производительности отряда одного рукава
  ///   на деблокирование 1куб. м из общей производительности 100куб. м занимаемой одним рукавов при выполнении АСР.
  /// </summary>
  private const double RUBBLE_SHARE = 0.15;

  private const double NIGHT_TIME = 1.5;

  /// <summary>
  ///   Количество единиц техники необходимой для ликвидации разрушений.
  /// </summary>
  private const int MECHANIZED_UNIT = 23; // (чел. в час).

  private const int MANUAL_RUBBLE_REMOVAL_UNIT = 7;

  /// <summary>
  ///   Количество единиц техники необходимой для выполнения разведки.
  /// </summary>
  private const int EXPLORATORY_UNIT = 3; // (чел./час.)

  /// <summary>
  ///   Количество единиц техники необходимой для ликвидации аварий и пожаров.
  /// </summary>
  private const int FIRE_EXTINGUISHING_UNIT = 6; // (чел. в час).

  /// <summary>
  ///   Количество часов нахождения под замком
  /// </summary>
  private const int STAY_LOCKED = 48; // часы

  private const int OTHER_MEDICAL_STAFF_NUMBER = 100; // (чел.)

  /// <summary>
  ///   Количество врачей - основание решения.
  /// </summary>
  private const int NUMBER_OF_DOCTORS = 8; // (чел.)

  /// <summary>
  ///   Количество медработников - основание решения.
  /// </summary>
  private const int NUMBER_OF_NURSES = 38; // (чел.)

  /// <summary>
  ///   Система координат WGS84
  /// </summary>
  private const int WGS84 = 4326;

  /// <summary>
  ///   Коэффициент длины для расчёта потребных сил и средств на расчистка путей.
  /// </summary>
  private const double LENGTH_COEFFICIENT = 0.6;

  /// <summary>
  ///   Основание решения ежемесячной ликвидации аварий на 1 км2.
  /// </summary>
  private const int ACCIDENT_COEFFICIENT = 8;

  /// <summary>
  ///   Количество сотрудников ВД патрульного постового звена
  /// </summary>
  private const int PATROL_UNIT = 7;

  /// <summary>
  /// Walks the work window one calendar day at a time and splits each slice into night and day
  /// hours from the sun's rise and set at p (Y is latitude, X is longitude). It returns 1 plus half
  /// the night share, so the result runs from 1 (all daylight) to 1.5 (all dark). Example: 18:00 to
  /// 06:00 with rise at 07:00 and set at 19:00 gives 1 day hour and 11 night hours, so 1 + 11/12 ×
  /// 0.5 ≈ 1.46. If both totals stay zero, the division is 0/0 and yields NaN.
  /// </summary>
  private static double GetPerformanceReducingCoef(DateTime startTime, DateTime endTime, PointD p)
  {
   var days = 0;
   var nightHours = 0.0;
   var daysHours = 0.0;

   // Runs once for each calendar date from the start date to the end date inclusive; an end
   // exactly at midnight adds a zero-length final slice.
   while (startTime.AddDays(days).Date <= endTime.Date)
   {
    // Only the first slice starts at the actual start time and later ones start at midnight; each
    // slice ends at the next midnight or at endTime, whichever comes first.
    var start = days == 0 ? startTime : startTime.AddDays(days).Date;
    var daylight = new Daylight(start, p.Y, p.X);
    var end = endTime > start.AddDays(1).Date ? start.AddDays(1).Date : endTime;

    // Durations of 0 and 1440 are handled below as the polar night and white night cases; rise and
    // set are read through .Value only between those bounds.
    if (daylight.Duration > 0 && daylight.Duration < 1440)
    {
     var rise = start.Date + daylight.Sun.Rise.Value;
     var set = start.Date + daylight.Sun.Set.Value;

     // If the slice ends before sunrise, its end can only be endTime, so the whole slice is night
     // and the break ends the loop for good.
     if (start < rise)
     {
      if (end > rise)
      {
       nightHours += (rise - start).TotalHours;
      }
      else
      {
       nightHours += (end - start).TotalHours;

       break;
      }
     }
     else
     {
      // A start after sunrise moves rise to the start, so day hours are counted only from the
      // start.
      rise = start;
     }

     if (start < set)
     {
      if (end > set)
      {
       daysHours += (set - rise).TotalHours;
      }
      else
      {
       // Ending before sunset means this is the last slice, so day hours run up to end and the
       // loop stops.
       daysHours += (end - rise).TotalHours;

       break;
      }
     }
     else
     {
      // A start after sunset sets set to start, so the rest of the slice counts as night below.
      set = start;
     }

     // Adds the evening hours after sunset, or after a late start, up to the slice end.
     nightHours += (end - set).TotalHours;
    }

    // Полярная ночь
    if (daylight.Duration == 0)
    {
     nightHours += (end - start).TotalHours;
    }

    // Белая ночь
    if (daylight.Duration == 1440)
    {
     daysHours += (end - start).TotalHours;
    }

    days++;
   }

   return 1 + nightHours / (nightHours + daysHours) * 0.5;
  }

  /// <summary>
  /// Maps one air temperature to a tier: below −20 gives 1.6, −20 up to −10 gives 1.4, −10 up to 0
  /// gives 1.3, 0 to 25 inclusive gives 1.0, and above 25 returns NIGHT_TIME, i.e. 1.5.
  /// </summary>
  private static double GetWeatherCoef(double airTemperature)
  {
   var result = 0.0;
   if (airTemperature < -20)
   {
    result = 1.6;
   }
   else if (airTemperature < -10)
   {
    result = 1.4;
   }
   else if (airTemperature < 0)
   {
    result = 1.3;
   }
   else if (airTemperature <= 25)
   {
    result = 1.0;
   }
   else
   {
    result = NIGHT_TIME;
   }

   return result;
  }

  /// <summary>
  /// Averages the temperature tier over the starting temperature plus one weather-service sample
  /// every interval hours, as long as the sample time stays within endTime. Example: 10 hours with
  /// interval 3 samples at +3, +6 and +9 h, so four values are averaged. interval must be positive,
  /// otherwise the loop condition never turns false.
  /// </summary>
  private static double GetWeatherCoef(
   DateTime startTime, DateTime endTime, PointD p, int interval, double airTemperature)
  {
   Trace.TraceInformation("Вычисление коэффициента погодных условий.");

   IWeatherService weatherService = null;

   var coef = GetWeatherCoef(airTemperature);
   var hoursCount = 1;
   for (var date = startTime; date.AddHours(interval * hoursCount) <= endTime; hoursCount++)
   {
    double t;
    try
    {
     // The channel is created on the first sample and reused; if creating it throws, it stays null
     // and is tried again on the next sample.
     if (weatherService == null)
     {
      var wf = new ChannelFactory<IWeatherService>("WeatherEndpoint");
      weatherService = wf.CreateChannel();
     }

     var weather = weatherService.GetWeather(p.Y, p.X, date.AddHours(interval * hoursCount));

     // A null reply or a missing temperature falls back to the starting temperature, as does any
     // exception caught below.
     t = weather != null && weather.AirTemperature.HasValue ? weather.AirTemperature.Value : airTemperature;
    }
    catch (Exception exc)
    {
     Trace.TraceError(
      "При выполнении запроса к сервису погоды возникла ошибка: " + string.Format("{0} ", exc.Message) +
      "Используется температура на момент начала работ.");
     t = airTemperature;
    }

    coef += GetWeatherCoef(t);
   }

   // hoursCount ends one above the number of samples, which matches the starting value already
   // added into coef.
   return coef / hoursCount;
  }

  /// <summary>
  /// Rubble height tiers: up to 2 gives 0.8, above 2 and below 4 gives NIGHT_TIME (1.5), and 4 or
  /// more gives 3.0.
  /// </summary>
  private static double ComplexityOfOpening(double rubbleHeight)
  {
   if (rubbleHeight <= 2)
   {
    return 0.8;
   }

   return rubbleHeight < 4 ? NIGHT_TIME : 3.0;
  }

  /// <summary>
  /// Builds every operation in a fixed order and fills each ForcesAndEquipment list. Duration is in
  /// hours and must be positive. geoService is used only when the input coordinate system is not
  /// WGS84.
  /// </summary>
  public static RequiredForce Calculate(ForcesAndEquipmentInputData forcesInputData, IGeoService geoService)
  {
   // A missing start time falls back to the explosion time, which then picks the month for the
   // default temperature and anchors the work window.
   var dt = forcesInputData.Beginning ?? forcesInputData.ExplosionTaskInputData.ExplosionDateTime;
   if (forcesInputData.Duration <= 0)
   {
    throw new ArgumentException("Предполагаемая длительность работ должна быть больше нуля.");
   }

   int queryInterval;
   double t;
   int shiftsPerDay;
   try
   {
    queryInterval = CommonSettings.Instance.TaskSettings.ExplosionTask.WeatherQueryInterval;

    var monthsAverageTemp =
     CommonSettings.Instance.TaskSettings.ExplosionTask.MonthAverageTemperature.Split(',');

    // MonthAverageTemperature is a comma-separated list indexed by month, with January at index 0.
    // It is parsed with the invariant culture, so decimals use a dot. Any count other than 12
    // falls back to 10°C.
    if (monthsAverageTemp.Length != 12)
    {
     Trace.TraceWarning(
      "В настройке для модуля Взрывы параметр MonthAverageTemperature не содержит 12 значений температур через запятую! " +
      "Будет использована температура 10°C");
     t = 10;
    }
    else
    {
     t = Convert.ToDouble(monthsAverageTemp[dt.Month - 1], CultureInfo.InvariantCulture);
    }

    shiftsPerDay = CommonSettings.Instance.TaskSettings.ExplosionTask.ShiftsPerDay;
   }
   catch (ArgumentNullException)
   {
    // Only ArgumentNullException is turned into this exception; a badly formatted temperature or
    // any other failure passes through unchanged.
    throw new NullReferenceException("Отсутствует одна или несколько настроек для модуля текущей задачи.");
   }

   var result = new RequiredForce();

   result.Deblocking = new Operation
   {
    Amount = forcesInputData.RubblesData.TotalRubbleVolume,
    Description = "Деблокирование пострадавших из-под завалов при разрушении зданий",
    Duration = new TimeSpan(forcesInputData.Duration, 0, 0),
    Name = "Деблокирование пострадавших",
    Units = "куб. м"
   };

   var end = dt.AddHours(forcesInputData.Duration);
   // X holds longitude and Y holds latitude, the order the daylight and weather calls read back.
   var tp = new PointD(forcesInputData.ExplosionTaskInputData.Longitude, forcesInputData.ExplosionTaskInputData.Latitude);
   if (forcesInputData.ExplosionTaskInputData.InputCoordSystemCode != WGS84)
   {
    // Перевод системы координат.
    tp = geoService.Transform(
     new PointD(
      forcesInputData.ExplosionTaskInputData.Longitude, forcesInputData.ExplosionTaskInputData.Latitude),
     forcesInputData.ExplosionTaskInputData.InputCoordSystemCode,
     WGS84);
   }

   var perRedCoeff = GetPerformanceReducingCoef(dt, end, tp);

   Trace.TraceInformation(string.Format("Коэффициент снижения производительности: {0}", perRedCoeff));

   // An explicit air temperature overrides the monthly average. It serves both as the first
   // averaged value and as the fallback for failed weather queries.
   var airTemperature = forcesInputData.AirTemperature ?? t;
   var weatherCoeff = GetWeatherCoef(dt, end, tp, queryInterval, airTemperature);

   Trace.TraceInformation(string.Format("Коэффициент погодных условий: {0}", weatherCoeff));

   // gens scales the mechanized deblocking crew, the driveway clearing figures and the accident
   // elimination figures.
   var gens = perRedCoeff * weatherCoeff;

   // Example: 1000 m³, Duration 10 h, structure coefficient 1 and gens 1 give 0.15 × 180 × 1 × 1 =
   // 27 mechanized rescuers.
   double qty =
    Math.Ceiling(
     RUBBLE_SHARE * (forcesInputData.RubblesData.TotalRubbleVolume * LABOR_CONTENT / forcesInputData.Duration) *
     forcesInputData.RubblesData.AverageStructureCoefficient * gens);

   result.Deblocking.ForcesAndEquipment.Add(
    new ResourceAmount
    {
     Amount = qty,
     Type = new ResourceType
     {
      Description = "Спасатели сводной механизированной группы разборки завалов разрушенных зданий",
      Name = "Спасатели сводной механизированной группы",
      Units = "чел"
     }
    });

   // From here qty is the mechanized crew divided by 11.5 × shiftsPerDay, and it drives the
   // scouts, fire units and manual crews. With 27 rescuers and 2 shifts it is 27 / 23 ≈ 1.17,
   // giving 1 scout, 1 fire unit and 2 firefighters.
   qty /= 11.5f * shiftsPerDay;

   var rsvd = new List<ResourceAmount>
   {
    new ResourceAmount
    {
     Amount = Math.Ceiling(qty / 5 * EXPLORATORY_UNIT),
     Type =
      new ResourceType
      {
       Description = "Разведчики, при деблокирования пострадавших из-под завалов",
       Name = "Разведчики",
       Units = "чел"
      }
    }
   };

   result.Deblocking.Suboperations.Add(
    new Operation
    {
     Description = "Проведение разведки перед операцией деблокирования",
     Name = "Разведка",
     ForcesAndEquipment = rsvd
    });

   result.FireExtinguishing = new Operation
   {
    Description = "Локализация и тушение пожаров при разрушении зданий",
    Name = "Пожаротушение"
   };
   result.FireExtinguishing.ForcesAndEquipment.Add(
    new ResourceAmount
    {
     Amount = Math.Ceiling(qty / 5),
     Type =
      new ResourceType
      {
       Description = "Пожарное отделение для локализации и тушения пожаров.",
       Name = "Пожарное отделение.",
       Units = "ед"
      }
    });
   result.FireExtinguishing.ForcesAndEquipment.Add(
    new ResourceAmount
    {
     Amount = Math.Ceiling(qty / 5 * FIRE_EXTINGUISHING_UNIT),
     Type =
      new ResourceType
      {
       Description = "Член пожарного отделения.",
       Name = "Пожарный",
       Units = "чел"
      }
    });

   // Ручная разборка завалов.
   result.Deblocking.ForcesAndEquipment.Add(
    new ResourceAmount
    {
     Amount = Math.Ceiling(shiftsPerDay * forcesInputData.RubblesData.ForcesRatioCoeff * qty),
     Type =
      new ResourceType
      {
       Description = "Звенья ручной разборки завалов разрушенных зданий",
       Name = "Звенья ручной разборки",
       Units = "ед"
      }
    });

   // Continuing the example with ForcesRatioCoeff 1: manual units come to ceil(2 × 1.17) = 3 and
   // their rescuers to ceil(16.4) = 17. This entry must stay at index 2 of the deblocking list,
   // which the personnel total below reads.
   result.Deblocking.ForcesAndEquipment.Add(
    new ResourceAmount
    {
     Amount = Math.Ceiling(shiftsPerDay * forcesInputData.RubblesData.ForcesRatioCoeff * qty * MANUAL_RUBBLE_REMOVAL_UNIT),
     Type =
      new ResourceType
      {
       Description = "Спасатели звена ручной разборки завалов разрушенных зданий",
       Name = "Спасатели звена ручной разборки",
       Units = "чел"
      }
    });

   result.Opening = new Operation
   {
    Amount = forcesInputData.RubblesData.LitteredProtectiveStructures,
    Description = "Вскрытие может осуществляться бульдозером, экскаватором, а в ряде случаев и вручную.",
    Duration = new TimeSpan(STAY_LOCKED, 0, 0),
    Name = "Вскрытие защитных сооружений",
    Units = "количество заваленных защитных сооружений"
   };

   // Opening uses a fixed 48-hour window, and the crews needed are ceil(structures × height tier /
   // 48). Example: 10 structures under 3 m of rubble give ceil(10 × 1.5 / 48) = 1.
   result.Opening.ForcesAndEquipment.Add(
    new ResourceAmount
    {
     Amount = Math.Ceiling(
      forcesInputData.RubblesData.LitteredProtectiveStructures *
      ComplexityOfOpening(forcesInputData.RubblesData.AverageRubbleHeight) / STAY_LOCKED),
     Type =
      new ResourceType
      {
       Description = "Расчёты, необходимые для вскрытия защитных сооружений из под завалов разрушенных зданий",
       Name = "Расчёты, необходимые для вскрытия защитных сооружений",
       Units = "ед"
      }
    });

   result.MedicalAid = new Operation
   {
    Amount = forcesInputData.InjuredPopulation,
    Description = "Оказание медицинской помощи пострадавшим при разрушении зданий",
    Name = "ПМП",
    Units = "чел"
   };

   // qty is reused as the number of 100-person first-aid detachments. Example: 250 injured give
   // 2.5, so 3 detachments, 20 doctors, 95 nurses and ceil(146 × 2.5) = 365 members.
   qty = forcesInputData.InjuredPopulation / (float)OTHER_MEDICAL_STAFF_NUMBER;
   result.MedicalAid.ForcesAndEquipment.Add(
    new ResourceAmount
    {
     Amount = Math.Ceiling(qty),
     Type =
      new ResourceType
      {
       Description = "Количество отрядов первой медицинской помощи (ПМП)",
       Name = "Отряды ПМП",
       Units = "ед"
      }
    });

   result.MedicalAid.ForcesAndEquipment.Add(
    new ResourceAmount
    {
     Amount = Math.Ceiling(qty * NUMBER_OF_DOCTORS),
     Type =
      new ResourceType
      {
       Description = "Врач отряда первой медицинской помощи.",
       Name = "Врач",
       Units = "чел"
      }
    });

   result.MedicalAid.ForcesAndEquipment.Add(
    new ResourceAmount
    {
     Amount = Math.Ceiling(qty * NUMBER_OF_NURSES),
     Type =
      new ResourceType
      {
       Description = "Средний медицинский персонал отряда первой медицинской помощи.",
       Name = "Средний медицинский персонал.",
       Units = "чел"
      }
    });

   result.MedicalAid.ForcesAndEquipment.Add(
    new ResourceAmount
    {
     Amount = Math.Ceiling(
      (NUMBER_OF_DOCTORS + NUMBER_OF_NURSES + OTHER_MEDICAL_STAFF_NUMBER) * qty),
     Type =
      new ResourceType
      {
       Description = "Член отряда первой медицинской помощи.",
       Name = "Член отряда первой медицинской помощи.",
       Units = "чел"
      }
    });

   // Sums personnel taken from the lists by position: mechanized rescuers, manual rescuers,
   // scouts, first-aid members and firefighters. Reordering any Add call above changes this sum.
   // In the example, 27 + 17 + 1 + 365 + 2 = 412.
   var deblockingForces = (int)(
    result.Deblocking.ForcesAndEquipment[0].Amount
    + result.Deblocking.ForcesAndEquipment[2].Amount
    + result.Deblocking.Suboperations[0].ForcesAndEquipment[0].Amount 
    + result.MedicalAid.ForcesAndEquipment[3].Amount 
    + result.FireExtinguishing.ForcesAndEquipment[1].Amount);

   // Расчистка подъездных путей.
   qty = LENGTH_COEFFICIENT * forcesInputData.RubblesData.TotalRubbleArea;

   result.ClearingDriveways = new Operation
   {
    Amount = qty,
    Description = "Расчистка подъездных путей для выполнения АСР при разрушении зданий.",
    Duration = new TimeSpan(forcesInputData.Duration, 0, 0),
    Name = "Расчистка путей",
    Units = "км"
   };

   // The (double) cast keeps shiftsPerDay / Duration from being integer division. Example: area 5
   // gives qty 3 km; with 2 shifts, 10 h and gens 1 that is 0.2 × 90 = 18 people and ceil(0.12 ×
   // 30) = 4 bulldozers.
   result.ClearingDriveways.ForcesAndEquipment.Add(
    new ResourceAmount
    {
     Amount = Math.Ceiling((double)shiftsPerDay / forcesInputData.Duration * (30 * qty) * gens),
     Type =
      new ResourceType
      {
       Description = "Участник расчистки подъездных путей при разрушении зданий.",
       Name = "Участник расчистки подъездных путей",
       Units = "чел"
      }
    });

   result.ClearingDriveways.ForcesAndEquipment.Add(
    new ResourceAmount
    {
     Amount = Math.Ceiling(
      1.2 / forcesInputData.Duration * (10 * qty) * gens),
     Type =
      new ResourceType
      {
       Description = "Бульдозер для расчистки подъездных путей при разрушении зданий.",
       Name = "Бульдозер",
       Units = "ед"
      }
    });

   // Ликвидации аварий.
   qty = ACCIDENT_COEFFICIENT * forcesInputData.RubblesData.TotalRubbleArea;

   // Only Amount is rounded up here; qty keeps the unrounded 8 × area for the crew and equipment
   // figures. Example: area 5 gives 40 accidents, 0.2 × 2000 = 400 crew members and 0.12 × 100 =
   // 12 machines.
   result.EliminationOfAccidents = new Operation
   {
    Amount = Math.Ceiling(qty),
    Description = "Ликвидации аварий на коммунально-энергетических сетях при разрушении зданий.",
    Duration = new TimeSpan(forcesInputData.Duration, 0, 0),
    Name = "Ликвидации аварий на КЭС",
    Units = "ед"
   };

   result.EliminationOfAccidents.ForcesAndEquipment.Add(
    new ResourceAmount
    {
     Amount = Math.Ceiling((double)shiftsPerDay / forcesInputData.Duration * (50 * qty) * gens),
     Type =
      new ResourceType
      {
       Description = "Член аварийно-технической команды.",
       Name = "Член аварийно-технической команды.",
       Units = "чел"
      }
    });

   result.EliminationOfAccidents.ForcesAndEquipment.Add(
    new ResourceAmount
    {
     Amount = Math.Ceiling(1.2 / forcesInputData.Duration * (2.5 * qty) * gens),
     Type =
      new ResourceType
      {
       Description = "Потребное количество инженерной техники для ликвидации аварий на КЭС.",
       Name = "Инженерная техника",
       Units = "ед"
      }
    });

   // Расчет потребных сил
   // ОВД

   var clearingDrivewaysAndEliminationOfAccidents =
    (int)(result.ClearingDriveways.ForcesAndEquipment[0].Amount
    + result.EliminationOfAccidents.ForcesAndEquipment[0].Amount);

   // The order-protection base is all the personnel counted above plus the clearing participants
   // and the accident crew, e.g. 412 + 18 + 400 = 830.
   qty = deblockingForces + clearingDrivewaysAndEliminationOfAccidents;

   result.Protection = new Operation
   {
    Amount = qty,
    Description = "Охрана общественного порядка во время АСДНР при разрушении зданий.",
    Name = "Охрана общественного порядка",
    Units = "чел"
   };

   // One patrol unit of PATROL_UNIT people is planned per 100 protected people, rounded up; 830
   // gives 9 units and ceil(58.1) = 59 guards.
   qty /= 100.0;

   result.Protection.ForcesAndEquipment.Add(
    new ResourceAmount
    {
     Amount = Math.Ceiling(qty * PATROL_UNIT),
     Type =
      new ResourceType
      {
       Description = "Член патрульного постового звена охраны общественного порядка.",
       Name = "Охранник",
       Units = "чел"
      }
    });

   result.Protection.ForcesAndEquipment.Add(
    new ResourceAmount
    {
     Amount = Math.Ceiling(qty),
     Type =
      new ResourceType
      {
       Description = "Патрульное постовое звено для охраны общественного порядка.",
       Name = "Патрульное постовое звено",
       Units = "ед"
      }
    });

   return result;
  }
 }
}
