/*
 * Loads the coordinate reference dictionaries once per process and builds transformations between
 * coordinate systems. The static constructor first fills each dictionary from resources embedded
 * in the assembly and marks those entries as internal. It then merges over them any data files
 * with the same names found in the application base directory. GetDefaultChain derives a
 * datum-shift chain routed through WGS84, and OldGeoTransform consumes such a chain. Its Init
 * validates the two systems, records the direction and prepares the datum shift and projection
 * methods. Transform then replays, for each point, the matching sequence of inverse projection,
 * datum shift and forward projection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap
{
    /// <summary>Статический класс для управления процессом проецирования.</summary>
    /// <remarks>Предоставляет доступ к словарям системных объектов, и позволяет
    /// создавать трансформацию между двумя объектами</remarks>
	public static class ProjectEngine
	{

		#region StaticConst
		/// <summary>
		/// The static constructor probes the application base directory for files with these names;
		/// the embedded resources loaded before them use matching literal names.
		/// </summary>
		internal const string ELLIPSOID_FILENAME = "Ellipsoid.dat";
		internal const string DATUM_FILENAME = "Datum.dat";
		internal const string DATUM_TRANSFORM_FILENAME = "DatumTransform.dat";
		internal const string GEODETIC_CS_FILENAME = "GeodeticCS.dat";
		internal const string PROJECTED_CS_FILENAME = "ProjectedCS.dat";
		internal const string DATUM_TRANSFORM_PREF_FILENAME = "DatumTransformPreferences.dat";

		internal const string INTERMAP_FOLDER = "InterMap";
		#endregion

		#region StaticField
		/// <summary>
		/// InternalInit creates these dictionaries, and afterwards they are only extended through
		/// Merge. The public properties hand out these same instances, so a change made through one
		/// of them is seen by every caller in the process.
		/// </summary>
		private static ParametersDictionary m_ParametersDictionary;
		private static DatumDictionary m_DatumDictionary;
		private static EllipsoidDictionary m_EllipsoidDictionary;
		private static GeodeticCSDictionary m_GeodeticCSDictionary;
		private static ProjectedCSDictionary m_ProjectedCSDictionary;
		private static DatumTransformPreferenceDictionary m_datumTransPrefDictionary;
		#endregion

		static ProjectEngine()
		{
			// Embedded data must be loaded first, because each optional file is merged into a
			// dictionary that InternalInit has already created; merging before that would call
			// Merge on a null field.
			InternalInit();
			string folder = AppDomain.CurrentDomain.BaseDirectory;

			// A missing file is skipped without error, and the embedded data alone is then used
			// for that dictionary.
			if (File.Exists(folder + ELLIPSOID_FILENAME))
				m_EllipsoidDictionary.Merge(new EllipsoidDictionary(folder+ELLIPSOID_FILENAME));
			if (File.Exists(folder + DATUM_FILENAME))
				m_DatumDictionary.Merge(new DatumDictionary(folder+DATUM_FILENAME));
			if (File.Exists(folder + DATUM_TRANSFORM_FILENAME))
				m_ParametersDictionary.Merge(new ParametersDictionary(folder+DATUM_TRANSFORM_FILENAME));
			if (File.Exists(folder + GEODETIC_CS_FILENAME))
				m_GeodeticCSDictionary.Merge(new GeodeticCSDictionary(folder+GEODETIC_CS_FILENAME));
			if (File.Exists(folder + PROJECTED_CS_FILENAME))
				m_ProjectedCSDictionary.Merge(new ProjectedCSDictionary(folder+PROJECTED_CS_FILENAME));
		}

		private static void InternalInit()
		{
			Assembly asm = Assembly.GetExecutingAssembly();
			// GetManifestResourceStream with a type scopes the name to that type's namespace, so
			// the resource is looked up as ProjectEngine's namespace followed by
			// Resources.Ellipsoid.dat.
			using (Stream stream = asm.GetManifestResourceStream(typeof(ProjectEngine), "Resources.Ellipsoid.dat"))
			{
				m_EllipsoidDictionary = new EllipsoidDictionary(stream);
				_SetInternalType(m_EllipsoidDictionary);
			}
			using (Stream stream = asm.GetManifestResourceStream(typeof(ProjectEngine), "Resources.Datum.dat"))
			{
				m_DatumDictionary = new DatumDictionary(stream);
				_SetInternalType(m_DatumDictionary);
			}
			using (Stream stream = asm.GetManifestResourceStream(typeof(ProjectEngine), "Resources.DatumTransform.dat"))
			{
				m_ParametersDictionary = new ParametersDictionary(stream);
				_SetInternalType(m_ParametersDictionary);
			}
			using (Stream stream = asm.GetManifestResourceStream(typeof(ProjectEngine), "Resources.GeodeticCS.dat"))
			{
				m_GeodeticCSDictionary = new GeodeticCSDictionary(stream);
				_SetInternalType(m_GeodeticCSDictionary);
			}
			using (Stream stream = asm.GetManifestResourceStream(typeof(ProjectEngine), "Resources.ProjectedCS.dat"))
			{
				m_ProjectedCSDictionary = new ProjectedCSDictionary(stream);
				_SetInternalType(m_ProjectedCSDictionary);
			}
		}

		/// <summary>
		/// Flags every object of a freshly loaded embedded dictionary as internal and calls
		/// AcceptChanges once all flags are set. The file-based dictionaries merged later are not
		/// passed through here.
		/// </summary>
		private static void _SetInternalType(DictionaryBase dict)
		{
			foreach (SpatialObject obj in dict)
				obj.IsInternal = true;
			dict.AcceptChanges();
		}

		[Obsolete("Вместо этого метода использовать ProjectedCoordinateSystem.FromCode() или GeodeticCoordinateSystem.FromCode() или CoordinateSystem.FromCode()")]
		public static SpatialObject GetProjection(int code)
		{
			// Negative codes return null without touching either dictionary.
			if (code < 0)
				return null;
			SpatialObject ret = null;
			// Geodetic systems are searched first, so a code present in both dictionaries resolves
			// to the geodetic one. A missing code yields null from the indexer and falls through
			// to the projected dictionary.
			ret = m_GeodeticCSDictionary[code];
			if (ret == null)
				ret = m_ProjectedCSDictionary[code];
			return ret;
		}
        /// <summary>
        /// Выдает цепочку преобразования по умолчанию для объектов.
        /// </summary>
        /// <param name="from">Исходная система координат</param>
        /// <param name="to">Конечная система координат</param>
        /// <returns>Цепочка трансформации</returns>
        /// <remarks>
        /// Выдает цепочку трансформации, октуда бы не шла трансформация - 
        /// цепочки трансформации вида Src->WGS84->Dest
        /// </remarks>
        public static DatumTransformParameters[] GetDefaultChain(SpatialObject from, SpatialObject to)
		{
			List<DatumTransformParameters> chain = new List<DatumTransformParameters>();
			Datum d1 = null, d2 = null;

			//Получаем датумы исходных систем координат
			if (from is ProjectedCoordinateSystem)
				d1 = (from as ProjectedCoordinateSystem).GeodeticCS.Datum;
			else if (from is GeodeticCoordinateSystem)
				d1 = (from as GeodeticCoordinateSystem).Datum;
			else
				throw new ProjectionEngineException("Исходный параметр не является координатной системой!");

			// Both arguments must be projected or geodetic systems; a projected system contributes
			// the datum of its underlying geodetic system.
			if (to is ProjectedCoordinateSystem)
				d2 = (to as ProjectedCoordinateSystem).GeodeticCS.Datum;
			else if (to is GeodeticCoordinateSystem)
				d2 = (to as GeodeticCoordinateSystem).Datum;
			else
				throw new ProjectionEngineException("Конечный параметр не является координатной системой!");
			
			//Вообще нет необходимости в преобразовании
			if (d1.Code == d2.Code)
				return null;

            //Если есть над-чем-смысл-трансформировать и 
            //х.с.к. исходная (или конечная) не WGS84, нужно построить 
            //трансформацию в цепочке
			bool success = false;
			// Example: source datum A and destination WGS84 give a one-element chain holding A's
			// step. A to B, where neither is WGS84, gives two elements, A's step first and B's
			// second. Equal datum codes have already returned null, not an empty array.
			if (d1.Code != 6326) //WGS84
			{
				foreach (DatumTransformParameters param in m_ParametersDictionary.GetParametersForDatum(d1))
				{
					// The first parameter set that touches WGS84 in either direction is taken, in
					// the order GetParametersForDatum yields them. The stored step may therefore
					// point into or out of WGS84, and no later candidates are examined.
					if (param.DestDatum.Code == 6326 || param.SourceDatum.Code == 6326)
					{
						chain.Add(param);
						success = true;
						break;
					}
				}
				if (!success)
					throw new ProjectionEngineException("Нет преобразования в WGS84 для " + d1.Name);
			}
			
			// Reset so that a success on the source side cannot hide a missing step for the
			// destination datum.
			success = false;
			if (d2.Code != 6326) //WGS84
			{
				foreach (DatumTransformParameters param in m_ParametersDictionary.GetParametersForDatum(d2))
				{
					if (param.DestDatum.Code == 6326 || param.SourceDatum.Code == 6326)
					{
						chain.Add(param);
						success = true;
						break;
					}
				}
				if (!success)
					throw new ProjectionEngineException(string.Format("Нет преобразования в WGS84 для {0}", d2.Name));
			}

			// With differing codes at least one datum is not WGS84, so the returned array holds
			// one or two steps, never zero.
			return chain.ToArray();
		}
        /// <summary>
        /// Словарь эллипсоидов
        /// </summary>
        public static EllipsoidDictionary Ellipsoids
		{
			get { return m_EllipsoidDictionary; }
		}
        /// <summary>
        /// Словарь датумов для проекционного движка.
        /// </summary>
        public static DatumDictionary Datums
		{
			get { return m_DatumDictionary; }
		}
        /// <summary>
        /// Словарь описаний параметров трансформации датумов для всех
        /// исходных и конечных датумов.
        /// </summary>
        public static ParametersDictionary DatumTransformParameters
		{
			get { return m_ParametersDictionary; }
		}

        /// <summary>
        /// Словарь, содержащий геодезические системы координат
        /// </summary>
        public static GeodeticCSDictionary GeodeticCSDictionary
		{
			get { return m_GeodeticCSDictionary; }
		}

        /// <summary>
        /// Словарь, содержащий картографические системы координат
        /// </summary>
        public static ProjectedCSDictionary ProjectedCSDictionary
		{
			get { return m_ProjectedCSDictionary; }
		}

		/// <summary>Создает экземпляр объекта, производящий трансформацию координат.</summary>
		/// <returns>Объект, производящий трансформацию координат</returns>
		[Obsolete("Использовать метод GeoTransform.FromCodes() или GeoTransform.Construct()")]
		public static GeoTransform CreateGeoTransform()
		{
			// Returns an uninitialised transform; IsInit stays false until an Init overload
			// reaches the point where it records the systems.
			return new OldGeoTransform();
		}
	}

	/// <summary>
	/// Transforms between geodetic and projected systems using the library's own datum shift and
	/// projection methods. One of the Init overloads must set it up before any Transform call.
	/// </summary>
	internal class OldGeoTransform : GeoTransform
	{
		/// <summary>
		/// Init chooses the direction once from the types of the two systems, and Transform uses it
		/// to pick the processing steps.
		/// </summary>
		enum TransformDirectionType : byte
		{
			GeodeticToGeodetic = 0,
			GeodeticToProjected = 1,
			ProjectedToGeodetic = 2,
			ProjectedToProjected = 3,
		}

		/// <summary>
		/// Created only when the two datums differ; when they match it stays null and Transform
		/// never calls it.
		/// </summary>
		private DatumTransform _DatumTransform;
		private DatumTransformParameters[] _Chain;
		private CoordinateSystem _From, _To;
		private TransformDirectionType _DirectionType;
		private bool _IsInit = false;

		internal OldGeoTransform()
		{
			_IsInit = false;
		}

		/// <summary>
		/// Same lookup as ProjectEngine.GetProjection but without the negative-code check. An
		/// unknown code returns null, which the Init overloads then reject.
		/// </summary>
		private SpatialObject _GetCS(int Code)
		{
			SpatialObject ret;
			ret = ProjectEngine.GeodeticCSDictionary[Code];
			if (ret == null)
				ret = ProjectEngine.ProjectedCSDictionary[Code];
			return ret;
		}
		
		public override DatumTransformParameters[] TransformChain
		{
			get { return _Chain; }
		}

		public override CoordinateSystem SourceCS
		{
			get { return _From; }
		}

		public override CoordinateSystem DestinationCS
		{
			get { return _To; }
		}

		public override void Init(int fromCode, int toCode, int transformCode1, int transformCode2)
		{
			// An unknown system code leaves src or dst null. The three-argument Init rejects that
			// with NullReferenceException, but only after the transform codes below have been
			// resolved.
			var src = _GetCS(fromCode);
			var dst = _GetCS(toCode);

			int count = 0;
			var trans = new DatumTransformParameters[2];

			// A code of 0 means no step. Each code keeps its own slot, so if only transformCode2 is
			// non-zero, count is 1 and the copy below skips the empty slot trans[0] and takes
			// trans[1].
			if (transformCode1 != 0)
			{
				count++;
				trans[0] = ProjectEngine.DatumTransformParameters[transformCode1];
				if (trans[0] == null)
					throw new ArgumentException("Преобразования с номером " + transformCode1.ToString() + " не существует!");
			}

			if (transformCode2 != 0)
			{
				count++;
				trans[1] = ProjectEngine.DatumTransformParameters[transformCode2];
				if (trans[1] == null)
					throw new ArgumentException("Преобразования с номером " + transformCode2.ToString() + " не существует!");
			}

			// With both codes zero the array is empty, and the final Init accepts an empty chain
			// only when the datums already match.
			var parms = new DatumTransformParameters[count];
			for (int i = 0; i < count; i++)
				parms[i] = trans[i + (transformCode1 == 0 ? 1 : 0)];
			
			Init(src, dst, parms);
		}

		public override void Init(int fromCode, int toCode, int transformCode)
		{
			// A zero second code gives a one-step chain.
			Init(fromCode, toCode, transformCode, 0);
		}

		public override void Init(int fromCode, int toCode)
		{
			var src = _GetCS(fromCode);
			var dst = _GetCS(toCode);
			// Without explicit codes, the two-system Init derives the chain through
			// GetDefaultChain via WGS84.
			Init(src, dst);
		}

		public override void Init(SpatialObject from, SpatialObject to)
		{
			if (from == null | to == null)
				throw new NullReferenceException();
			if (!((from is GeodeticCoordinateSystem) || (from is ProjectedCoordinateSystem)))
				throw new ArgumentException("Это не координатная система", "from");
			if (!((to is GeodeticCoordinateSystem) || (to is ProjectedCoordinateSystem)))
				throw new ArgumentException("Это не координатная система", "to");
			// GetDefaultChain returns null when both datum codes match. The three-argument Init
			// accepts a null chain only on its equal-datum paths, and those compare datums with
			// Equals rather than by code.
			var parms = ProjectEngine.GetDefaultChain(from, to);
			Init(from, to, parms);
		}

		public override void Init(SpatialObject from, SpatialObject to, DatumTransformParameters[] chain)
		{
			
			if (from == null | to == null)
				throw new NullReferenceException();
			if (!((from is GeodeticCoordinateSystem) || (from is ProjectedCoordinateSystem)))
				throw new ArgumentException("Это не координатная система", "from");
			if (!((to is GeodeticCoordinateSystem) || (to is ProjectedCoordinateSystem)))
				throw new ArgumentException("Это не координатная система", "to");
			// Equal systems are rejected, so an identity transform cannot be built through this
			// class.
			if (from.Equals(to))
				throw new ArgumentException("Системы идентичны!");

			_From = from as CoordinateSystem;
			_To = to as CoordinateSystem;
			_Chain = chain;
			// The fields and IsInit are set before the direction-specific setup, so they already
			// hold the new systems if that setup throws.
			_IsInit = true;

			// Each branch prepares exactly what the matching case in Transform will call: the
			// datum shift when the datums differ, and ProjectionMethod.Init for every projected
			// side.
			if ((_From is GeodeticCoordinateSystem) & (_To is GeodeticCoordinateSystem))
			{
				_DirectionType = TransformDirectionType.GeodeticToGeodetic;
				GeodeticCoordinateSystem sys1 = _From as GeodeticCoordinateSystem;
				GeodeticCoordinateSystem sys2 = _To as GeodeticCoordinateSystem;
				if (sys1.Datum.Equals(sys2.Datum))
					//Датумы одинаковы, трансформация не нужна
					return;
				//Датумы различны, 
				//необходимо преобразование датумов
				
				//Проверяем параметры трансформации датумов
				if (_Chain == null || _Chain.Length == 0)
					throw new ProjectionEngineException("Не установлены параметры трансформации датумов!");
				_DatumTransform = new DatumTransform();
				_DatumTransform.Init(sys1.Datum, sys2.Datum, _Chain);
			}
			else if ((_From is GeodeticCoordinateSystem) & (_To is ProjectedCoordinateSystem))
			{
				_DirectionType = TransformDirectionType.GeodeticToProjected;
				GeodeticCoordinateSystem sys1 = _From as GeodeticCoordinateSystem;
				ProjectedCoordinateSystem sys2 = _To as ProjectedCoordinateSystem;
				if (sys1.Datum.Equals(sys2.GeodeticCS.Datum))
				{ sys2.ProjectionMethod.Init(sys2.GeodeticCS.Datum, sys2.ProjectParameters); return; }
				
				//Датумы различны, 
				//необходимо преобразование датумов
				
				//Проверяем параметры трансформации датумов
				if (_Chain == null || _Chain.Length == 0)
					throw new ProjectionEngineException("Не установлены параметры трансформации датумов!");
				// Here the shift is built before the projection is initialised, whereas the
				// projected-to-geodetic branch initialises the projection first.
				// ProjectionMethod.Init acts on the projection object held by the coordinate
				// system itself rather than on this transform.
				_DatumTransform = new DatumTransform();
				_DatumTransform.Init(sys1.Datum, sys2.GeodeticCS.Datum, this._Chain);
				
				//Инициализируем проекцию
				sys2.ProjectionMethod.Init(sys2.GeodeticCS.Datum, sys2.ProjectParameters);
			}
			else if ((_To is GeodeticCoordinateSystem) & (_From is ProjectedCoordinateSystem))
			{
				_DirectionType = TransformDirectionType.ProjectedToGeodetic;
				ProjectedCoordinateSystem sys1 = _From as ProjectedCoordinateSystem;
				GeodeticCoordinateSystem sys2 = _To as GeodeticCoordinateSystem;
				if (sys2.Datum.Equals(sys1.GeodeticCS.Datum))
				{ sys1.ProjectionMethod.Init(sys1.GeodeticCS.Datum, sys1.ProjectParameters); return; }
				
				//Датумы различны, 
				//необходимо преобразование датумов
				//Проверяем параметры трансформации датумов
				sys1.ProjectionMethod.Init(sys1.GeodeticCS.Datum, sys1.ProjectParameters);

				if(_Chain == null || _Chain.Length == 0)
					throw new ProjectionEngineException("Не установлены параметры трансформации датумов!");
				_DatumTransform = new DatumTransform();
				// Source and destination order follows the data flow: points are first unprojected
				// on sys1's datum and then shifted to sys2's datum.
				_DatumTransform.Init(sys1.GeodeticCS.Datum, sys2.Datum, _Chain);
			}
			else if ((_To is ProjectedCoordinateSystem) & (_From is ProjectedCoordinateSystem))
			{
				_DirectionType = TransformDirectionType.ProjectedToProjected;
				ProjectedCoordinateSystem sys1 = _From as ProjectedCoordinateSystem;
				ProjectedCoordinateSystem sys2 = _To as ProjectedCoordinateSystem;
				if (sys2.GeodeticCS.Datum.Equals(sys1.GeodeticCS.Datum))
				{
					sys1.ProjectionMethod.Init(sys1.GeodeticCS.Datum, sys1.ProjectParameters);
					sys2.ProjectionMethod.Init(sys2.GeodeticCS.Datum, sys2.ProjectParameters);
					return;
				}
				
				//Датумы различны, 
				//необходимо преобразование датумов
				sys1.ProjectionMethod.Init(sys1.GeodeticCS.Datum, sys1.ProjectParameters);
				
				//Проверяем параметры трансформации датумов
				if(_Chain == null || _Chain.Length == 0)
					throw new ProjectionEngineException("Не установлены параметры трансформации датумов!");
				_DatumTransform = new DatumTransform();
				_DatumTransform.Init(sys1.GeodeticCS.Datum, sys2.GeodeticCS.Datum, _Chain);

				// The destination projection is initialised last, so on either datum path both
				// projected systems end up initialised.
				sys2.ProjectionMethod.Init(sys2.GeodeticCS.Datum, sys2.ProjectParameters);
			}
			else
			{
				throw new ProjectionEngineException("Пространственные преобразования для данных объектов не поддерживаются!");
			}
		}

		public override void Transform(double inX, double inY, out double outX, out double outY)
		{
            GeodeticCoordinateSystem geodeticSystem;
            ProjectedCoordinateSystem projectedSystem, projectedSystem2;
			double ggx, ggy;
			double elevation;
			// The direction recorded by Init selects the steps, and every path goes through
			// geographic coordinates. The datum-equality checks repeat those in Init, so
			// _DatumTransform is used only when Init created it.
			switch (_DirectionType)
			{
				case TransformDirectionType.GeodeticToGeodetic:
					var src = _From as GeodeticCoordinateSystem;
					geodeticSystem = _To as GeodeticCoordinateSystem;
					//Трансформация нужна, только если датумы разные
					if (!src.Datum.Equals(geodeticSystem.Datum))
						_DatumTransform.Shift(inX, inY, 0, out outX, out outY, out elevation);
					else
					{
						outX = inX;
						outY = inY;
					}
					break;
				case TransformDirectionType.GeodeticToProjected:
					//Трансформация нужна, только если датумы разные
					var src2 = _From as GeodeticCoordinateSystem;
					projectedSystem2 = _To as ProjectedCoordinateSystem;
					if (!src2.Datum.Equals(projectedSystem2.GeodeticCS.Datum))
					{
						// The input height is fixed at 0 and the output height is ignored, so only
						// the horizontal result is carried forward.
						_DatumTransform.Shift(inX, inY, 0, out ggx, out ggy, out elevation);
						projectedSystem2.ProjectionMethod.FromLL(ggx, ggy, out outX, out outY);
					}
					else
						projectedSystem2.ProjectionMethod.FromLL(inX, inY, out outX, out outY);
					break;
				case TransformDirectionType.ProjectedToGeodetic:
					projectedSystem = _From as ProjectedCoordinateSystem;
					geodeticSystem = _To as GeodeticCoordinateSystem;
					//Трансформация нужна, только если датумы разные
					if (!projectedSystem.GeodeticCS.Datum.Equals(geodeticSystem.Datum))
					{
						projectedSystem.ProjectionMethod.ToLL(inX, inY, out ggx, out ggy);
						_DatumTransform.Shift(ggx, ggy, 0, out outX, out outY, out elevation);
					}
					else
						projectedSystem.ProjectionMethod.ToLL(inX, inY, out outX, out outY);
					break;
				case TransformDirectionType.ProjectedToProjected:
					projectedSystem = _From as ProjectedCoordinateSystem;
					projectedSystem2 = _To as ProjectedCoordinateSystem;
					//Трансформация нужна, только если датумы разные
					if (!projectedSystem.GeodeticCS.Datum.Equals(projectedSystem2.GeodeticCS.Datum))
					{
						projectedSystem.ProjectionMethod.ToLL(inX, inY, out ggx, out ggy);
						double ggx2, ggy2, h;
						_DatumTransform.Shift(ggx, ggy, 0, out ggx2, out ggy2, out h);
						projectedSystem2.ProjectionMethod.FromLL(ggx2, ggy2, out outX, out outY);
					}
					else
					{
						// When the datums match, the point is still unprojected and then
						// reprojected, because the two projections can differ.
						projectedSystem.ProjectionMethod.ToLL(inX, inY, out ggx, out ggy);
						projectedSystem2.ProjectionMethod.FromLL(ggx, ggy, out outX, out outY);
 					}
					break;
				default:
					outX = inX;
					outY = inY;
					break;
			}
		}

		public override bool IsInit
		{
			get { return _IsInit; }
		}
	}
}
