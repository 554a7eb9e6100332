using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;
using System.Drawing.Design;
using Cylevo.InterMap.UI;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap
{
	/// <summary>
	/// Предоставляет обработку текста, в котором находится название столбца.
	/// </summary>
	public class RendererTextParser
	{
		#region Статические данные

		/// <summary>
		/// Обозначает экранирующий символ.
		/// </summary>
		public const char EscapeChar = '\\';
		/// <summary>
		/// Обозначает символ, ознаменовывающий начало имени столбца.
		/// </summary>
		public const char ColumnNameStartChar = '[';
		/// <summary>
		/// Обозначает символ, ознаменовывающий конец имени столбца.
		/// </summary>
		public const char ColumnNameEndChar = ']';

		/// <summary>
		/// Строковое представление экранирующего символа.
		/// </summary>
		private static readonly string escapeString = EscapeChar.ToString();
		/// <summary>
		/// Экранирующее последовательность для проектного отображения строки.
		/// </summary>
		private static readonly string designEscapeString = escapeString + escapeString;
		/// <summary>
		/// Строковое представление символа, ознаменовывающего начало имени столбца.
		/// </summary>
		private static readonly string columnNameStartString = ColumnNameStartChar.ToString();
		/// <summary>
		/// Экранирующая последовательность символа, ознаменовывающего начало имени столбца.
		/// для проектного отображения строки.
		/// </summary>
		private static readonly string designColumnNameStartString = escapeString + columnNameStartString;
		/// <summary>
		/// Строковое представление символа, ознаменовывающего конец имени столбца.
		/// </summary>
		private static readonly string columnNameEndString = ColumnNameEndChar.ToString();
		/// <summary>
		/// Экранирующая последовательность символа, ознаменовывающего конец имени столбца.
		/// для проектного отображения строки.
		/// </summary>
		private static readonly string designColumnNameEndString = escapeString + columnNameEndString;

		/// <summary>
		/// Возвращает экземпляр <see cref="RendererTextParser"/>, полученный в результате обработки заданной строки.
		/// </summary>
		/// <param name="value">Строка обработки.</param>
		public static RendererTextParser Parse(string value)
		{
			// A template is split into alternating blocks: constant text and bracketed column
			// names. For "A[Name]\[x\]" the result is Const "A", ColumnName "Name", Const "[x]".
			RendererTextParser parser = new RendererTextParser();

			// получаем массив символов обрабатываемой строки
			char[] charr = value.ToCharArray();

			// буфер, в котором накапливается полученное значение "текущей пары"
			List<char> buffer = new List<char>();
			// текущий обработанный символ массива
			char currentChar = ' ';

			// флаг, означающий, что текущий символ после экранирующего символа
			bool isEscape = false;
			// флаг, означающий, что текущий блок "ячейки" имеет тип "имя столбца"
			bool isColumnName = false;

			// пройдем по массиву символов
			for (int i = 0; i < charr.Length; i++)
			{
				// текущий символ
				currentChar = charr[i];

				// проверим, является ли текущий символ после экранирующего
				if (isEscape)
				{
					// в случае, когда текущий символ после экранирующего в него обязательно
					// должен быть одним из экранируемых, имеет место синтаксическая ошибка
					if (currentChar != EscapeChar &&
						currentChar != ColumnNameStartChar && currentChar != ColumnNameEndChar)
					{
						// After a backslash only a backslash, "[" or "]" is allowed; the reported
						// position is one-based.
						throw new Exception(String.Format("Неизвестная escape-последовательность '{0}{1}'({2}).",
							EscapeChar, currentChar, i + 1));
					}

					// в противном случае добавляем текущий символ в буфер
					buffer.Add(currentChar);
					// и снижаем флаг экранирования до конца обработки текущего символа
					isEscape = false;

					// если текущий символ экранирующий
				}
				else
				{
					// переводим флаг экранирующего символа в положение зависимости от текущего символа
					isEscape = (currentChar == EscapeChar);
					// если текущий символ не экранирующий
					if (!isEscape)
					{
						// если текущий символ обозначает...
						if (currentChar == ColumnNameStartChar)
						{
							// ...начало имени столбца
							// в случае, когда в данный момент мы уже находимся в блоке имени столбца,
							// имеет место синтаксическая ошибка
							if (isColumnName)
							{
								// Column names cannot nest, so a second "[" before "]" is an
								// error.
								throw new Exception(String.Format("Недопустимый символ в названии столбца '{0}'({1}).",
									currentChar, i + 1));
							}
							// в случае, когда в буфере разместились какие-либо данные, значит этот
							// блок перед блоком имени столбца является константным
							if (buffer.Count > 0)
							{
								TextPair pair = new TextPair();
								pair.Value = CharListToString(buffer);
								pair.Type = TextType.Const;
								buffer.Clear();
								parser.pairs.Add(pair);
							}

							isColumnName = true;

						}
						else
							if (currentChar == ColumnNameEndChar)
							{
								// ...конец имени столбца
								// в случае, когда в данный момент мы не находимся в блоке имени столбца,
								// имеет место синтаксическая ошибка
								if (!isColumnName)
								{
									// A "]" outside a column name must be escaped.
									throw new Exception(String.Format("Недопустимый символ в константе '{0}'({1}).",
										currentChar, i + 1));
								}
								// формируем предназначенный для добавления в список блок имени столбца
								TextPair pair = new TextPair();
								// обрезаем пробелы на концах если таковые имеются
								pair.Value = CharListToString(buffer).Trim();
								// попытка связать блок с пустым именем столбца является синтаксической ошибкой
								if (pair.Value == string.Empty)
								{
									throw new Exception(String.Format("Название столбца не может быть пустым({0}).",
										i + 1));
								}
								pair.Type = TextType.ColumnName;
								buffer.Clear();
								parser.pairs.Add(pair);
								isColumnName = false;

							}
							else
							{
								// в противном случае добавляем текущий символ в буфер
								buffer.Add(currentChar);
							}
					}
				}
			}

			// если в процессе обработки был обнаружен недостаток символа 
			// конца имени столбца, генерируем соответствующее исключение
			if (isColumnName)
			{
				// An opening "[" without a matching "]" is rejected rather than taken as plain
				// text.
				throw new Exception("Не закончено название столбца.");
			}

			// а если был обнаружен недостаток экранируемого символа
			// после экранирующего символа, генерирем исключение
			if (isEscape)
			{
				// A trailing lone backslash has nothing to escape; the position given is the
				// string length.
				throw new Exception(String.Format("Неизвестная escape-последовательность '{0}'({1}).",
					EscapeChar, charr.Length));
			}

			// в случае, если после обработки буфер не пуст значит последний блок является константным
			if (buffer.Count > 0)
			{
				TextPair pair = new TextPair();
				pair.Value = CharListToString(buffer);
				pair.Type = TextType.Const;
				buffer.Clear();
				parser.pairs.Add(pair);
			}

			// все прошло нормально, возвращаем результат
			return parser;
		}

		/// <summary>
		/// Выносим в отдельный метод для простоты переносимости c 1.x фреймворка(в 1.x нет LINQ) и др.
		/// </summary>
		private static String CharListToString(List<char> list)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(list.ToArray());
			return sb.ToString();
		}

		#region Операторы
		/// <summary>
		/// Реализует операцию эквивалентности для текущего типа.
		/// </summary>
		/// <param name="a">Левый операнд.</param>
		/// <param name="b">Правый операнд.</param>
		public static bool operator ==(RendererTextParser a, RendererTextParser b)
		{
			if (ReferenceEquals(a, b))
			{
				return true;
			}

			if (a as object == null || b as object == null)
			{
				return false;
			}

			// Two parsers are equal when their escaped template text matches, so different block
			// lists that produce the same text still compare equal.
			return a.GetDesignString() == b.GetDesignString();
		}

		/// <summary>
		/// Реализует операцию неэквивалентности для текущего типа.
		/// </summary>
		/// <param name="a">Левый операнд.</param>
		/// <param name="b">Правый операнд.</param>
		public static bool operator !=(RendererTextParser a, RendererTextParser b)
		{
			return !(a == b);
		}

		#endregion

		#endregion

		#region Свойства

		/// <summary>
		/// Возвращает значение, определяющее наличие каких-либо названий столбцов в обработанной
		/// строке <see cref="RendererTextParser.GetDesignString()"/>.
		/// </summary>
		public bool HasColumnNames
		{
			get
			{
				foreach (TextPair pair in pairs)
				{
					if (pair.Type == TextType.ColumnName)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Возвращает или задает список структур отдельных блоков обрабатываемой строки.
		/// </summary>
		private List<TextPair> pairs = new List<TextPair>();
		public List<TextPair> Pairs
		{
			get { return pairs; }
			// The list can be replaced from outside; the parse methods assume it is non-null.
			set { pairs = value; }
		}

		#endregion

		#region Методы

		#region Конструкторы

		public RendererTextParser()
		{
		}

		#endregion

		#region Экранирование

		/// <summary>
		/// Возвращает строку после обработки для проектного отображения <see cref="RendererTextParser.GetDesignString()"/>.
		/// </summary>
		/// <param name="value">Строка обработки.</param>
		private string GetDesignString(string value)
		{
			// проверяем наличие хотя бы одного потенциально экранирующего символа
			if (!value.Contains(escapeString) && !value.Contains(columnNameStartString) && !value.Contains(columnNameEndString))
			{
				return value;
			}
			else
			{
				// производим последовательную замену всех экранирующих
				// последовательностей обрабатываемой строки на проектные
				string retVal = value;
				if (value.Contains(escapeString))
				{
					// Backslashes must be doubled before the brackets are escaped; doing it
					// afterwards would double the backslashes just inserted before brackets.
					retVal = retVal.Replace(escapeString, designEscapeString);
				}
				if (value.Contains(columnNameStartString))
				{
					retVal = retVal.Replace(columnNameStartString, designColumnNameStartString);
				}
				if (value.Contains(columnNameEndString))
				{
					retVal = retVal.Replace(columnNameEndString, designColumnNameEndString);
				}
				return retVal;
			}
		}

		/// <summary>
		/// Условный эквивалент ToString
		/// </summary>
		public string GetDesignString()
		{
			StringBuilder sb = new StringBuilder();
			string escStr = EscapeChar.ToString();
			string escStrExEsc = escStr + escStr;
			string colnamestartstr = ColumnNameStartChar.ToString();
			string colnameendstr = ColumnNameEndChar.ToString();

			// Column names are wrapped in unescaped brackets while their contents and constants
			// are escaped, so the output parses back into the same blocks.
			foreach (TextPair pair in pairs)
			{
				if (pair.Type == TextType.ColumnName)
				{
					sb.Append(ColumnNameStartChar);
					sb.Append(GetDesignString(pair.Value));
					sb.Append(ColumnNameEndChar);
				}
				else
				{
					sb.Append(GetDesignString(pair.Value));
				}
			}
			return sb.ToString();
		}

		#endregion
		#region Получение экранированной строки

		/// <summary>
		/// Возвращает представление строки обработки для предварительного просмотра.
		/// </summary>
		public string GetPreviewString()
		{
			StringBuilder sb = new StringBuilder();

			foreach (TextPair pair in pairs)
			{
				if (pair.Type == TextType.ColumnName)
				{
					sb.Append(pair.Value);
				}
				else
				{
					sb.Append(pair.Value);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Возвращает обрабатываемую строку без строки данных.
		/// </summary>
		/// <returns>Строка, соответствующая строке обработки.</returns>
		public string GetString()
		{
			return GetString(null);
		}

		/// <summary>
		/// Возвращает обрабатываемую строку, в которой в местах расположения зарезервированных
		/// названий столбца находятся соответствующие значения по этим названиям в указанных данных.
		/// </summary>
		/// <param name="semantics">Строка данных.</param>
		public string GetString(IMapObjectSemantics semantics)
		{
			// A template with column names cannot be filled without data, while a constant-only
			// template works without any.
			if (HasColumnNames && semantics == null)
			{
				throw new Exception("Для правильной работы парсера необходима строка данных.");
			}
			StringBuilder sb = new StringBuilder();

			// проходим по блокам обрабатываемой структуры
			foreach (TextPair pair in pairs)
			{
				if (pair.Type == TextType.Const)
				{
					// добавляем константа в случае константного блока
					sb.Append(pair.Value);
				}
				else
				{
					// добавляем строковые представление значение в случае блока с именем столбца,
					// если такой столбец существует в указанных данных
					object val;
					// A column missing from the data contributes nothing to the output instead of
					// raising an error.
					if (semantics.TryGetValue(pair.Value, out val))
					{
						// A null value stored for an existing column contributes nothing.
						if (val != null)
						{
							sb.Append(val.ToString());
						}
					}
				}
			}
			// возвращаем результат
			return sb.ToString();
		}

		#endregion

		#endregion

		#region Вспомогательные типы

		/// <summary>
		/// Определяет структуру, предоставляющую отдельное значение текста и его тип.
		/// </summary>
		public class TextPair
		{
			/// <summary>
			/// Константное значение или имя столбца, взависимости от заданного в <see cref="Type"/> типа.
			/// </summary>
			public string Value = string.Empty;
			/// <summary>
			/// Тип структуры.
			/// </summary>
			public TextType Type;

			public override string ToString()
			{
				return string.Format("{0}({1})", Value, Type);
			}
		}

		#endregion

		#region Переопределение фундаментальных типов

		/// <summary>
		/// Проверяет на равенство текущий экземпляр и заданный объект.
		/// </summary>
		/// <param name="obj">Объект для сравнения с текущим экземпляром.</param>
		public override bool Equals(object obj)
		{
			if ((object)this == obj)
			{
				return true;
			}

			return (obj is RendererTextParser) && (this == (RendererTextParser)obj);
		}

		/// <summary>
		/// Возвращает хэш-код текущего экземпляра.
		/// </summary>
		public override int GetHashCode()
		{
			// The hash follows the same escaped text used for equality, keeping equal parsers at
			// equal hash codes.
			return this.GetDesignString().GetHashCode();
		}

		#endregion

	}

}
