using System;
using Cylevo.CS3.Model.Hydrology;


namespace Cylevo.CS3.Engine.Hydrology
{
	/// <summary>
	/// Описывает исключения нарушения целостности графа гидросети
	/// </summary>
	public class RiverGraphIntegrityException : Exception
	{
		/// <summary>
		/// Получает номер вершины графа <see cref="RiverVertex"/>, при обходе которая была выявлена
		/// ошибка целостности
		/// </summary>
		public int? VertexIndex { get; set; }

		/// <summary>
		/// Создаёт исключение целостности графа гидросети
		/// </summary>
		/// <param name="message">Сообщение об ошибке</param>
		/// <param name="vertexIndex">Номер вершины графа</param>
		public RiverGraphIntegrityException(string message = "Нарушена целостность графа дискретизации сети водотоков", int? vertexIndex = null)
			: base(message)
		{
			// Null when the fault is not tied to one vertex.
			VertexIndex = vertexIndex;
		}
	}
}
