/*
 * Adds map query operators to IQueryable<MapObject> that do no work themselves: each records a
 * call to itself, with the current query expression and its arguments as constants, and hands that
 * to the source's query provider. Operators that shape a query return a new deferred query through
 * CreateQuery, so they chain; those returning a geometry collection, an extent or one object run
 * the accumulated tree through Execute. The provider has to recognise these methods in the tree to
 * give them any meaning.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap
{
    public static class QueryableExtensions
    {
		public static IQueryable<MapObject> OrderBy(this IQueryable<MapObject> source, string filter)
		{
			if (source == null)
				throw new NullReferenceException("source не может быть null!");
			// GetCurrentMethod resolves to this very OrderBy overload, so the provider sees
			// exactly this MethodInfo, and the filter string is stored uninterpreted.
			return source.Provider.CreateQuery<MapObject>(Expression.Call(null, ((MethodInfo)(MethodBase.GetCurrentMethod())), source.Expression, Expression.Constant(filter)));
		}

		public static IQueryable<MapObject> OrderByDescending(this IQueryable<MapObject> source, string filter)
		{
			if (source == null)
				throw new NullReferenceException("source не может быть null!");
			return source.Provider.CreateQuery<MapObject>(Expression.Call(null, ((MethodInfo)(MethodBase.GetCurrentMethod())), source.Expression, Expression.Constant(filter)));
		}
		
		public static IQueryable<MapObject> Filter(this IQueryable<MapObject> source, string filter)
		{
			if (source == null)
				throw new NullReferenceException("source не может быть null!");
			return source.Provider.CreateQuery<MapObject>(Expression.Call(null, ((MethodInfo)(MethodBase.GetCurrentMethod())), source.Expression, Expression.Constant(filter)));
		}

		public static IQueryable<MapObject> Intersects(this IQueryable<MapObject> source, Primitive polygon)
		{
			// The polygon check runs before the source check, so a non-polygon raises
			// ArgumentException even when source is null.
			if (polygon.GeometryType != GeometryType.Polygon)
				throw new ArgumentException("Примитив должен быть полигоном!");
			if (source == null)
				throw new NullReferenceException("source не может быть null!");
			return source.Provider.CreateQuery<MapObject>(Expression.Call(null, ((MethodInfo)(MethodBase.GetCurrentMethod())), source.Expression, Expression.Constant(polygon)));
		}

		delegate void CacheInfoRefHandler(ref ICacheInfo cacheInfo);

		public static IQueryable<MapObject> UseExtentAndCache(this IQueryable<MapObject> source, ExtentF extent, ICacheInfo cacheInfo, Action<ICacheInfo> updeteAction)
		{
			if (source == null)
				throw new NullReferenceException("source не может быть null!");
			Expression<Action<ICacheInfo>> action;
			var paramF = Expression.Parameter(typeof(ICacheInfo), "info");
			// The callback is wrapped in an anonymous object and invoked from a lambda, so it
			// reaches the provider as an expression tree rather than a bare delegate constant.
			action = Expression.Lambda<Action<ICacheInfo>>(Expression.Invoke(Expression.Property(Expression.Constant(new { updeteAction = updeteAction }), "updeteAction"), paramF), paramF);
			// The explicit constant types keep a null cacheInfo typed as ICacheInfo rather than
			// object, which Expression.Call needs to match this method's parameters.
			return source.Provider.CreateQuery<MapObject>(Expression.Call(null, ((MethodInfo)(MethodBase.GetCurrentMethod())), source.Expression, Expression.Constant(extent, typeof(ExtentF)), Expression.Constant(cacheInfo, typeof(ICacheInfo)), action));
		}

		public static GeometryCollection ToGeometryCollection(this IQueryable<MapObject> source)
		{
			if (source == null)
				throw new NullReferenceException("source не может быть null!");
			// Execute runs the whole chained query at once; nothing is evaluated before this call.
			return source.Provider.Execute<GeometryCollection>(Expression.Call(null, ((MethodInfo)(MethodBase.GetCurrentMethod())), source.Expression));
		}

		public static ExtentF GetExtent(this IQueryable<MapObject> source)
		{
			if (source == null)
				throw new NullReferenceException("source не может быть null!");
			return source.Provider.Execute<ExtentF>(Expression.Call(null, ((MethodInfo)(MethodBase.GetCurrentMethod())), source.Expression));
		}

		public static MapObject GetObjectById(this IQueryable<MapObject> source, string id)
		{
			if (source == null)
				throw new NullReferenceException("source не может быть null!");
			return source.Provider.Execute<MapObject>(Expression.Call(null, ((MethodInfo)(MethodBase.GetCurrentMethod())), source.Expression, Expression.Constant(id)));
		}
	}
}
