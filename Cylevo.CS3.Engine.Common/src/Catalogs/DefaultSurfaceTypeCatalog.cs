using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Engine.Common.Catalogs
{
    /// <summary>
    /// Справочник типов поверхности.
    /// </summary>
    public class DefaultSurfaceTypeCatalog : System.Collections.Generic.IEnumerable<SurfaceType>
    {
        /// <summary>
        /// Экземпляр справочника типов поверхности.
        /// </summary>
        public static DefaultSurfaceTypeCatalog Instance = new DefaultSurfaceTypeCatalog();

        /// <summary>
        /// Типовая поверхность - Снег
        /// </summary>
        public SurfaceType Snow { get; } = new SurfaceType() { Name = "Снег", Description = "Ровная местность, покрытая снегом", RoughnessFactor = 0.001 };

        /// <summary>
        /// Типовая поверхность - Низкая трава
        /// </summary>
        public SurfaceType LowGrass { get; } = new SurfaceType() { Name = "Низкая трава", Description = "Ровная местность с высотой травы до 1 см", RoughnessFactor = 0.001 };

        /// <summary>
        /// Типовая поверхность - Средняя трава
        /// </summary>
        public SurfaceType MediumGrass { get; } = new SurfaceType() { Name = "Средняя трава", Description = "Ровная местность с высотой травы до 15 см", RoughnessFactor = 0.01 };

        /// <summary>
        /// Типовая поверхность - Высокая трава
        /// </summary>
        public SurfaceType HighGrass { get; } = new SurfaceType() { Name = "Высокая трава", Description = "Ровная местность с высотой травы до 60 см", RoughnessFactor = 0.05 };

        /// <summary>
        /// Типовая поверхность - Кустарник
        /// </summary>
        public SurfaceType Bush { get; } = new SurfaceType() { Name = "Кустарник", Description = "Местность, покрытая кустарником", RoughnessFactor = 0.12 };

        /// <summary>
        /// Типовая поверхность - Лес
        /// </summary>
        public SurfaceType Forest { get; } = new SurfaceType() { Name = "Лес", Description = "Лес, высотой до 10 м", RoughnessFactor = 0.4 };

        /// <summary>
        /// Типовая поверхность - Городская застройка
        /// </summary>
        public SurfaceType Urban { get; } = new SurfaceType() { Name = "Городская застройка", Description = "Городская застройка", RoughnessFactor = 1 };

        /// <summary>
        /// Получить описание справочника.
        /// </summary>
        public override string ToString()
        {
            return "Справочник типов поверхности по умолчанию для определения характерного размера шероховатости";
        }

        /// <summary>
        /// The enumeration order goes from the lowest roughness factor to the highest. Snow and low
        /// grass both have 0.001.
        /// </summary>
        public System.Collections.Generic.IEnumerator<SurfaceType> GetEnumerator()
        {
            yield return Snow;
            yield return LowGrass;
            yield return MediumGrass;
            yield return HighGrass;
            yield return Bush;
            yield return Forest;
            yield return Urban;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
