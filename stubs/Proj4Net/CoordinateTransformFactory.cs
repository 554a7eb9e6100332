// Заменитель библиотеки Proj4Net: фабрика преобразований координат между двумя системами координат
// и само преобразование (ICoordinateTransform.Transform). Вычисления выполняет пакет ProjNET.
using System;
using GeoAPI.Geometries;
using ProjNet.CoordinateSystems.Transformations;

namespace Proj4Net
{
    /// <summary>
    /// Преобразование координат из одной системы координат в другую
    /// </summary>
    public interface ICoordinateTransform
    {
        /// <summary>
        /// Преобразует точку source и записывает результат в destination
        /// </summary>
        Coordinate Transform(Coordinate source, Coordinate destination);
    }

    /// <summary>
    /// Фабрика преобразований координат
    /// </summary>
    public class CoordinateTransformFactory
    {
        private readonly CoordinateTransformationFactory _Factory = new CoordinateTransformationFactory();

        public ICoordinateTransform CreateTransform(CoordinateReferenceSystem source, CoordinateReferenceSystem destination)
        {
            try
            {
                return new CoordinateTransform(
                    _Factory.CreateFromCoordinateSystems(source.CoordinateSystem, destination.CoordinateSystem).MathTransform);
            }
            catch (Exception e)
            {
                throw new Proj4NetException(
                    "Не удалось построить преобразование " + source.Name + " -> " + destination.Name + ": " + e.Message, e);
            }
        }

        private class CoordinateTransform : ICoordinateTransform
        {
            private readonly MathTransform _MathTransform;

            public CoordinateTransform(MathTransform mathTransform)
            {
                _MathTransform = mathTransform;
            }

            public Coordinate Transform(Coordinate source, Coordinate destination)
            {
                double x = source.X;
                double y = source.Y;
                try
                {
                    _MathTransform.Transform(ref x, ref y);
                }
                catch (Exception e)
                {
                    throw new Proj4NetException("Ошибка преобразования координат: " + e.Message, e);
                }
                if (double.IsNaN(x) || double.IsNaN(y) || double.IsInfinity(x) || double.IsInfinity(y))
                {
                    throw new Proj4NetException("Точка вне области определения преобразования");
                }
                destination.X = x;
                destination.Y = y;
                return destination;
            }
        }
    }
}
