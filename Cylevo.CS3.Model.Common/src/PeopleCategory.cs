/*
 * Describes a group of people by optional gender and age bounds, and builds a Russian display
 * label from them in ToString.
 */
namespace Cylevo.CS3.Model.Common
{
	public class PeopleCategory
	{
		/// <summary>
		/// A single shared instance with no gender or ages; its setters are public, so any change
		/// is seen by every user.
		/// </summary>
		public static PeopleCategory AllPeople { get; } = new PeopleCategory
		{
			Name = "Люди",
			Description = "Мужчины и женщины любого возраста"
		};

		public string Name { get; set; }
		public string Description { get; set; }
		public Gender? Gender { get; set; }
		public double? AgeFrom { get; set; }
		public double? AgeTo { get; set; }

		/// <summary>
		/// Takes the base label from the first matching gender and age rule, appends an age phrase,
		/// then adds "; " and Description. A comparison with a null AgeFrom is false, so a male
		/// with only AgeTo set gets "Мужчины".
		/// </summary>
		public override string ToString()
		{
			var name = Name ?? "";
			if (name.Length > 0) name += ";";
			if (Gender == CS3.Model.Common.Gender.Male && AgeFrom != null && AgeTo != null && AgeFrom >= 16 && AgeTo <= 21)
				name = "Юноши";
			else if (Gender == CS3.Model.Common.Gender.Male && AgeTo != null && AgeFrom <= 17)
				name = "Мальчики";
			else if (Gender == CS3.Model.Common.Gender.Male && AgeTo != null && AgeFrom <= 21)
				name = "Мальчики и юноши";
			else if (Gender == CS3.Model.Common.Gender.Male)
				name = "Мужчины";
			else if (Gender == CS3.Model.Common.Gender.Female && AgeFrom != null && AgeTo != null && AgeFrom >= 16 && AgeTo <= 20)
				name = "Девушки";
			else if (Gender == CS3.Model.Common.Gender.Female && AgeTo != null && AgeFrom <= 16)
				name = "Девочки";
			else if (Gender == CS3.Model.Common.Gender.Female && AgeTo != null && AgeFrom <= 20)
				name = "Девочки и девушки";
			else if (Gender == CS3.Model.Common.Gender.Female)
				name = "Женщины";
			else if (AgeFrom != null && AgeTo != null && AgeFrom >= 16 && AgeTo <= 20)
				name = "Юноши и девушки";
			else if (AgeTo != null && AgeFrom <= 16)
				name = "Дети";
			else
				name = "Люди";

			if (AgeFrom != null && AgeTo != null)
			{
				if (AgeFrom == AgeTo)
					name = name + string.Format(" {0:0.#} {1}", AgeFrom, _RussianYearUnit((int)AgeFrom.Value));
				else
					name = name + string.Format(" от {0:0.#} до {1:0.#} лет", AgeFrom, AgeTo);
			}
			else if (AgeFrom != null)
				name = name + string.Format(" от {0:0.#} {1}", AgeFrom, _RussianYearUnit((int)AgeFrom.Value));
			else if (AgeTo != null)
				name = name + string.Format(" до {0:0.#} {1}", AgeTo, _RussianYearUnit((int)AgeTo.Value));
			if (!string.IsNullOrEmpty(Description))
				name += "; " + Description;
			return name;
		}
		/// <summary>
		/// Returns "года" for 1 and for 21, 31, 41 and so on; 11 and every other value give "лет".
		/// </summary>
		private string _RussianYearUnit(int years)
		{
			if (years == 1 || (years >= 21 && years % 10 == 1)) return "года";
			return "лет";
		}
	}
}
