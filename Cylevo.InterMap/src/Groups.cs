namespace Cylevo.InterMap
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	/// <summary>
	/// Базовая коллекция групп учетных записей.
	/// </summary>
	[Serializable]
	public sealed class Groups : InterMapCollection, IEnumerable<Group>
	{

		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		/// <remarks>Для внутреннего пользования.</remarks>
		internal Groups()
			: base()
		{
		}

		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		/// <remarks>Для внутреннего пользования.</remarks>
		private Groups(SerializationInfo information, StreamingContext context)
			: base(information, context)
		{
		}

		/// <summary>
		/// Доступ к группе по ее идентификатору.
		/// </summary>
		public Group this[Guid id]
		{
			get
			{
				return (Group)(base[id]);
			}
		}

		/// <summary>
		/// Доступ к группе по ее индексу в коллекции.
		/// </summary>
		public Group this[int index]
		{
			get
			{
				return (Group)(base[index]);
			}
		}

		/// <summary>
		/// Не используется.
		/// </summary>
		/// <returns></returns>
		public override InterMapObject CreateClone()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Проект-владелец коллекции.
		/// </summary>
		public override Project OwnerProject
		{
			get
			{
				if (Parent != null)
				{
					return Parent as Project;
				}
				return null;
			}
		}

		/// <summary>
		/// Доступ к группе по ее имени.
		/// </summary>
		/// <param name="name">Имя элемента коллекции.</param>
		/// <returns></returns>
		public new Group[] FindByName(string name)
		{
			InterMapObject[] res = base.FindByName(name);
			List<Group> resList = new List<Group>(res.Length);
			foreach (Group obj in res)
			{
				resList.Add(obj);
			}
			return resList.ToArray();
		}

		internal bool Remove(Group group)
		{
			//Нельзя удалить последнюю группу администраторов, которая содержится в текущем аккаунте
			Account account = this.OwnerProject.CurrentAccount;
			// With no one logged in, any group may be removed.
			if (account != null)
			{
				bool foundAdmin = false;
				foreach (Group g in account.Groups)
				{
					if ((g != group) && g.HasPrivilegy(Privilegy.Administrating))
					{
						foundAdmin = true;
						break;
					}
				}
				if (!foundAdmin)
				{
					string errorString = string.Format(Resources.Messages.Str_Roles_GroupUsed, group.Name, account.Name);
					throw new Exception(errorString);
				}
			}

			//Удаляем группу из всех аккаунтов, содержащих ее
			foreach (Account acc in group.OwnerProject.Accounts)
			{
				if (acc.InGroup(group))
				{
					acc.RemoveFromGroup(group);
				}
			}

			// Returns whatever the base removal reports, even though memberships have already been
			// dropped.
			return base.Remove(group);
		}

		/// <summary>
		/// Перечислитель элементов коллекции.
		/// </summary>
		/// <returns></returns>
		public new IEnumerator<Group> GetEnumerator()
		{
			return new InterMapEnumerator<Group>(this.ToArray());
		}

		/// <summary>
		/// Метод преобразует коллекцию в массив.
		/// </summary>
		/// <returns></returns>
		public Group[] ToArray()
		{
			List<Group> result = new List<Group>();
			foreach (InterMapObject interMapObject in List)
			{
				result.Add(interMapObject as Group);
			}
			return result.ToArray();
		}

	}
}
