/*
 * Provides geographic services for a dam-break flood model on top of an InterMap geo service. It
 * converts points and primitives between the project coordinate system and other systems, searches
 * configured map layers for rivers, water gauges and buildings, and looks up destruction
 * thresholds by structure type. The constructor fixes the project coordinate system from the base
 * class's `_settings` and builds a fixed threshold table. `GetBuildings` gives each building one
 * of three type names that are keys of that table, so its output can be passed straight to
 * `GetDestructionCharacteristics`. Layer names and search tolerances come from `Settings.Default`,
 * and an empty layer name makes the matching search return an empty array.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Cylevo.CS3.Model.Flood.DamBreak;
using Cylevo.CS3.Model.Waterworks;
using Cylevo.CS3.Provider.Flood.DamBreak.Geo.InterMap.Properties;
using Cylevo.CS3.Provider.Geo.InterMap;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Provider.Flood.DamBreak.Geo.InterMap {
	/// <summary>
	/// The attribute tells JetBrains code inspections not to report the type as unused when no
	/// direct reference to it exists.
	/// </summary>
	[UsedImplicitly]
	public class InterMapGeoProvider : InterMapGeoService, IGeoProvider {
		/// <summary>
		/// Maps a structure-type name to three threshold records, always in the order Complete,
		/// Severe, Medium. In every one of the 30 entries, WaterHeight and Velocity never increase
		/// from Complete to Medium. Lookups use the default string comparer, so a key must match
		/// exactly, including case and spacing.
		/// </summary>
		private readonly Dictionary<string, DestructionLevelValues[]> _destructionCharacteristics;
		/// <summary>
		/// Project coordinate system code, read once at construction. All ConvertToProjection and
		/// ConvertFromProjection overloads convert to or from it, and SearchWaterGauges falls back
		/// to it when a primitive has no code of its own.
		/// </summary>
		private readonly int _ProjectionCoordSystem;

		/// <summary>
		/// The base constructor runs before this body, so `_settings` is already available when
		/// DefaultCS is read here.
		/// </summary>
		public InterMapGeoProvider() {
			_ProjectionCoordSystem = _settings.DefaultCS;

			// The collection initializer calls Add for each entry, so a repeated key would throw
			// ArgumentException and the provider could not be constructed. Keep names unique when
			// extending the table.
			_destructionCharacteristics = new Dictionary<string, DestructionLevelValues[]> {
				{
					"Сборные деревянные жилые дома",
					new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 3, Velocity = 2 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 2.5, Velocity = 1.5 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 1, Velocity = 1 }
					}
				},
				{
					"Деревянные дома (1-2 этажа)",
					new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 3.5, Velocity = 2 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 2.5, Velocity = 1.5 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 1, Velocity = 1 }
					}
				},
				{
					"Легкие 1-2 этажные бескаркасные постройки",
					new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 3.5, Velocity = 2 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 2.5, Velocity = 1.5 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 1, Velocity = 1 }
					}
				},
				{
					"Кирпичные малоэтажные здания (1-3 этажа)",
					new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 4, Velocity = 2 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 3, Velocity = 2 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 2, Velocity = 1 }
					}
				},
				{
					"Промышленные здания с легким металлическим каркасом и здания бескаркасной постройки",
					new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 5, Velocity = 2.5 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 3.5, Velocity = 2 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 2, Velocity = 1.5 }
					}
				},
				{
					"Кирпичные дома средней этажности (4 этажа и более)",
					new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 6, Velocity = 3 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 4, Velocity = 2.5 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 2.5, Velocity = 1.5 }
					}
				},
				{
					"Промышленные здания с тяжелым металлическим или железобетонным каркасом (стены из керамзитобетонных панелей)",
					new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 7.5, Velocity = 4 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 6, Velocity = 3 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 3, Velocity = 1.5 }
					}
				},
				{
					"Бетонные и железобетонные здания, здания антисейсмической конструкции",
					new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 12, Velocity = 4 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 9, Velocity = 3 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 4, Velocity = 1.5 }
					}
				},
				{"Стенки, набережные и пирсы на деревянных сваях", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 6, Velocity = 6 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 2, Velocity = 4 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 1, Velocity = 1 }}},

			{"Стенки, набережные и пирсы ряжевой конструкции с заполнением камнем", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 5, Velocity = 6 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 3, Velocity = 4 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 1, Velocity = 1 }}},

			{"Стенки, набережные и пирсы на железобетонных и металлических сваях", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 6, Velocity = 6 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 3, Velocity = 4 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 1, Velocity = 2 }}},

			{"Стенки, набережные, молы выполнены из кладки массивов", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 7, Velocity = 6 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 4, Velocity = 4 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 2, Velocity = 2 }}},

			{"Массивы-гиганты", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 7, Velocity = 7 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 4, Velocity = 6 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 2, Velocity = 2 }}},

			{"Станочное оборудование", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 3, Velocity = 2 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 2, Velocity = 2 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 1, Velocity = 1 }}},

			{"Оборудование химических и электротехнических цехов и лабораторий", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 4, Velocity = 1.5 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 2, Velocity = 1.5 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 1, Velocity = 1 }}},

			{"Стапели и стапельные места судостроительных и судоремонтных мастерских", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 4, Velocity = 4 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 3, Velocity = 3 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 2, Velocity = 1 }}},

			{"Трансформаторные подстанции", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 5, Velocity = 2 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 4, Velocity = 2 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 2, Velocity = 1 }}},

			{"Крановое оборудование: партальный кран грузоподъемностью 5 т", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 6, Velocity = 4 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 6, Velocity = 2 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 2, Velocity = 1.5 }}},

			{"Крановое оборудование: партальный кран грузоподъемностью 10 т", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 8, Velocity = 5 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 6, Velocity = 2 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 2, Velocity = 2 }}},

			{"Крановое оборудование: партальный кран грузоподъемностью 15 т", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 8, Velocity = 6 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 6, Velocity = 3 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 2, Velocity = 2 }}},

			{"Мостовой перегружатель грузоподъемностью 16 т", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 10, Velocity = 9 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 6, Velocity = 4 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 2, Velocity = 2 }}},

			{"Деревянные мосты", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 1, Velocity = 2 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 1, Velocity = 1.5 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 0.5, Velocity = 0.5 }}},

			{"Железобетонные мосты", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 2, Velocity = 3 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 1, Velocity = 2 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 0.5, Velocity = 0.5 }}},

			{"Металлические мосты и путепроводы с пролетом 30-100 м", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 2, Velocity = 3 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 1, Velocity = 2 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 0.5, Velocity = 0.5 }}},

			{"Металлические мосты и путепроводы с пролетом более 100 м", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 2, Velocity = 2 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 1, Velocity = 1 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 0.5, Velocity = 0.5 }}},

			{"Железнодорожные пути", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 2, Velocity = 2 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 1, Velocity = 1.5 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 0.5, Velocity = 0.5 }}},

			{"Дороги с гравийным (щебеночным) покрытием", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 2.5, Velocity = 2 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 1, Velocity = 1.5 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 0.5, Velocity = 0.5 }}},

			{"Шоссейные дороги с асфальтовым покрытием", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 4, Velocity = 3 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 2, Velocity = 1.5 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 1, Velocity = 1 }}},
			{"Автомашины", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 2, Velocity = 2 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 1.5, Velocity = 1.5 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 1, Velocity = 1 }}},
			{"Подвижной железнодорожный состав", new[] {
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Complete, WaterHeight = 3.5, Velocity = 3 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Severe, WaterHeight = 3, Velocity = 1.5 },
						new DestructionLevelValues { DestructionLevel = DestructionLevel.Medium, WaterHeight = 1.5, Velocity = 1 }}}};
			}

			#region IGeoProvider members

			#region Convert methods

			/// <summary>Преобразовать точку в систему координат проекта.</summary>
			/// <param name="point">Преобразуемая точка.</param>
			/// <param name="fromCoordSystemCode">Код системы координат в которой задана точка.</param>
			/// <returns>Преобразованная точка.</returns>
			public PointF ConvertToProjection(PointF point, int fromCoordSystemCode) {
				// Widens the float point to PointD, reuses the double-precision overload, and
				// returns the result as a PointF, so the result has only single precision.
				return ConvertToProjection(new PointD(point.X, point.Y), fromCoordSystemCode).ToPointF();
			}

			/// <summary>Преобразовать точку в систему координат проекта.</summary>
			/// <param name="point">Преобразуемая точка.</param>
			/// <param name="fromCoordSystemCode">Код системы координат в которой задана точка.</param>
			/// <returns>Преобразованная точка.</returns>
			public PointD ConvertToProjection(PointD point, int fromCoordSystemCode) {
				// The source system comes from the caller and the target is always the project
				// system fixed in the constructor.
				return Transform(point, fromCoordSystemCode, _ProjectionCoordSystem);
			}

			/// <summary>Преобразовать примитив в систему координат проекта.</summary>
			/// <param name="primitive">Преобразуемый примитив.</param>
			/// <param name="fromCoordSystemCode">Код системы координат, в которой задан примитив.</param>
			/// <returns>Преобразованный примитив.</returns>
			public Primitive ConvertToProjection(Primitive primitive, int fromCoordSystemCode) {
				// Same conversion as the point overload, applied to a whole primitive through the
				// base class's Transform.
				return Transform(primitive, fromCoordSystemCode, _ProjectionCoordSystem);
			}

			/// <summary>Преобразовать точку из системы координат проекта в другую систему координат.</summary>
			/// <param name="point">Преобразуемая точка.</param>
			/// <param name="toCoordSystemCode">Код той системы координат, в которую предполагается преобразовать точку.</param>
			/// <returns>Преобразованная точка.</returns>
			public PointF ConvertFromProjection(PointF point, int toCoordSystemCode) {
				// Mirrors the PointF ConvertToProjection: it widens to PointD, converts, and
				// narrows back to float.
				return ConvertFromProjection(new PointD(point.X, point.Y), toCoordSystemCode).ToPointF();
			}

			/// <summary>Преобразовать точку из системы координат проекта в другую систему координат.</summary>
			/// <param name="point">Преобразуемая точка.</param>
			/// <param name="toCoordSystemCode">Код той системы координат, в которую предполагается преобразовать точку.</param>
			/// <returns>Преобразованная точка.</returns>
			public PointD ConvertFromProjection(PointD point, int toCoordSystemCode) {
				// The reverse of ConvertToProjection: the project system is the source and the
				// caller's code is the target.
				return Transform(point, _ProjectionCoordSystem, toCoordSystemCode);
			}

			/// <summary>Преобразовать примитив из системы координат проекта в другую систему координат.</summary>
			/// <param name="primitive">Преобразуемый примитив.</param>
			/// <param name="toCoordSystemCode">Код той системы координат, в которую предполагается преобразовать точку.</param>
			/// <returns>Преобразованный примитив.</returns>
			public Primitive ConvertFromProjection(Primitive primitive, int toCoordSystemCode) {
				// Converts a whole primitive from the project system into the system given by
				// toCoordSystemCode.
				return Transform(primitive, _ProjectionCoordSystem, toCoordSystemCode);
			}

			#endregion

			/// <summary>Найти на карте реку, которая пересекается с окружностью определенного радиуса вокруг точки.</summary>
			/// <param name="point">Точка.</param>
			public async Task<Primitive> SearchRiver(PointF point) {
				// Passes the point, the configured search tolerance and a one-element list holding
				// only the river layer to the base class's UnionLines. The method is async without
				// any await, so it runs synchronously and returns an already completed task; an
				// exception from UnionLines surfaces when the task is awaited.
				return UnionLines(point, Settings.Default.SearchRiverTolerance, new[] { Settings.Default.RiverLayerName });
			}

			/// <summary>
			/// Finds hydrological stations on the water-gauge layer within a buffer around the
			/// river primitive. Like SearchRiver, it has no await and completes synchronously.
			/// </summary>
			public async Task<HydrologicalStation[]> SearchWaterGauges(Primitive riverPrimitive) {
				// With no gauge layer configured, no buffer is built and an empty array is
				// returned.
				if(string.IsNullOrEmpty(Settings.Default.WaterGaugeLayerName))
					return new HydrologicalStation[] { };

				// A CoordinateSystemCode of 0 is treated as unset. For example, a river primitive
				// with code 0 is searched in `_ProjectionCoordSystem`, and that code is then
				// stored on every station returned.
				var srcCoordSystem = riverPrimitive.CoordinateSystemCode == 0 ? _ProjectionCoordSystem : riverPrimitive.CoordinateSystemCode;
				// The river line is widened by SearchWaterGaugesTolerance into an area, and only
				// gauge objects within that area are returned by GetObjects.
				var buf = PrimitiveOp.Buffer(riverPrimitive, Settings.Default.SearchWaterGaugesTolerance, PrimitiveOp.BufferHighQuality);
				try {
					// Each station takes the first point of its object's first geometry. The
					// objects come back in the river's coordinate system, which is recorded in
					// CoordinateSystemId.
					return
						GetObjects(Settings.Default.WaterGaugeLayerName, buf, srcCoordSystem)
							.Select(o => new HydrologicalStation { Latitude = o.Geometry.First().Points[0].X, Longitude = o.Geometry.First().Points[0].Y, CoordinateSystemId = srcCoordSystem })
							.ToArray();
				}
				catch (Exception ex) {
					// If an object has no geometry, First() throws InvalidOperationException. That
					// exception, and any failure from GetObjects, is written to the trace here
					// first.
					WriteExceptionInTrace(ex);
					// `throw;` rethrows the original exception with its stack trace, so callers
					// see the failure. GetBuildings, by contrast, swallows its errors.
					throw;
				}
			}

			/// <summary>Получить здания и сооружения, находящиеся в пределах зоны возможного затопления.</summary>
			/// <param name="floodZone">Примитив, описывающий зону возможного затопления.</param>
			/// <param name="coordSystemCode">Код системы координат, в которой задан примитив.</param>
			public async Task<Building[]> GetBuildings(Primitive floodZone, int coordSystemCode) {
				// With no building layer configured, the flood zone is not queried and an empty
				// array is returned.
				if(string.IsNullOrEmpty(Settings.Default.BuildingLayerName))
					return new Building[0];
				// Buildings are collected in a list so that those already found can still be
				// returned if a later object fails.
				var result = new List<Building>();
				// The try wraps the whole loop, so one failing object ends the scan. Everything
				// added before it is kept and returned.
				try {
					// floodZone is queried in the caller's coordSystemCode, and each result is
					// recorded in that same system without conversion.
					foreach (var buildingObj in GetObjects(Settings.Default.BuildingLayerName, floodZone, coordSystemCode)) {
						// The building's location is the center of its geometry, as computed by
						// PrimitiveOp.GetCenter.
						var center = PrimitiveOp.GetCenter(buildingObj.Geometry);
						int floorCount;
						// The floor count is read from the attribute named by
						// BuildingTypeFieldName. When the attribute is missing, -1 marks
						// "unknown", which later falls through to the default type.
						if (!buildingObj.Semantics.TryGetValue(Settings.Default.BuildingTypeFieldName, out floorCount)) {
							// -1 fails both checks below, so the building keeps the default
							// wooden-house type name.
							floorCount = -1;
						}
						string address;
						// The lookup result is ignored. On a missing attribute, the address is
						// whatever TryGetValue writes to its out parameter.
						buildingObj.Semantics.TryGetValue(Settings.Default.BuildingAddressFieldName, out address);

						// Default type for a floor count of 0 or less, including the -1 set for a
						// missing attribute. All three names chosen here are keys of
						// `_destructionCharacteristics`, so GetDestructionCharacteristics will
						// find them.
						string buildingTypeName = "Сборные деревянные жилые дома";
						// A floor count of 4 or more selects the mid-rise brick type. For example,
						// 5 floors gives the four-and-more key.
						if (floorCount >= 4) {
							buildingTypeName = "Кирпичные дома средней этажности (4 этажа и более)";
						}
						else if (floorCount > 0) {
							// Floor counts 1 to 3 select the low-rise brick type. For example, 2
							// floors gives this key.
							buildingTypeName = "Кирпичные малоэтажные здания (1-3 этажа)";
						}

						// Latitude takes the center's Y and Longitude its X. CoordSystemCode
						// records that the values are still in the caller's system.
						result.Add(new Building {
							Address = address,
							BuildingTypeName = buildingTypeName,
							CoordSystemCode = coordSystemCode,
							Latitude = center.Y,
							Longitude = center.X
						});
					}
				}
				catch (Exception ex) {
					// The error is only traced and not rethrown, so the caller gets a possibly
					// partial or empty array instead of an exception.
					WriteExceptionInTrace(ex);
				}
				return result.ToArray();
			}

			/// <summary>Получить характеристики разрушений для указанного типа зданий.</summary>
			/// <param name="buildingTypeName">Имя типа здания.</param>
			/// <returns>Характеристики разрушений.</returns>
			public DestructionLevelValues[] GetDestructionCharacteristics(string buildingTypeName) {
				// The indexer throws KeyNotFoundException for a name not in the table and
				// ArgumentNullException for null. The stored array itself is returned, not a copy,
				// so writing into it changes what later calls return.
				return _destructionCharacteristics[buildingTypeName];
			}

			#endregion
		}
	}
