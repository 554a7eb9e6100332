namespace Cylevo.InterMap
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.Security.Permissions;
	using Cylevo.InterMap.Managers;
	using Cylevo.InterMap.Resources;

	/// <summary>
	/// Базовая коллекция учетных записей.
	/// </summary>
	[Serializable]
	public sealed class Accounts : InterMapCollection, IEnumerable<Account>
	{
		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		/// <remarks>Для внутреннего пользования.</remarks>
		internal Accounts()
			: base()
		{
		}

		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		/// <remarks>Для внутреннего пользования.</remarks>
		private Accounts(SerializationInfo information, StreamingContext context)
			: base(information, context)
		{
		}

		/// <summary>
		/// Доступ к учетной записи по ее идентификатору.
		/// </summary>
		public Account this[Guid id]
		{
			get
			{
				return (Account)(base[id]);
			}
		}

		/// <summary>
		/// Доступ к учетной записи по ее индексу в коллекции.
		/// </summary>
		public Account this[int index]
		{
			get
			{
				return (Account)(base[index]);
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
		/// Ищет учетную запись среди элементов коллекции.
		/// </summary>
		/// <param name="accountName">Имя учетной записи в коллекции.</param>
		/// <param name="password">Пароль учетной записи.</param>
		/// <returns>Объект учетной записи в коллекции.</returns>
		/// <exception cref="AccountNotFoundException">Если учетная запись не найдена.</exception>
		/// <exception cref="WrongAccountPasswordException">Если пароль неверный.</exception>
		public Account FindAccount(string accountName, string password)
		{
			Account foundAccount = null;
			// The name is trimmed and lower-cased, but stored names are only lower-cased, so a
			// stored name with surrounding spaces never matches.
			string nameToFind = accountName.Trim().ToLower();
			// Enumerating this collection goes through a snapshot array, so the first match in
			// collection order wins when names differ only by case.
			foreach (Account account in this)
			{
				if (account.Name.ToLower() == nameToFind)
				{
					foundAccount = account;
					break;
				}
			}

			// An unknown name is reported before the password is checked, so the two failures stay
			// distinguishable to the caller.
			if (foundAccount == null)
			{
				throw new AccountNotFoundException(accountName);
			}

			// Only hashes are compared; the plain password is hashed with the same SecurityManager
			// routine used for stored accounts.
			if (foundAccount.PasswordHash != SecurityManager.HashOf(password))
			{
				throw new WrongAccountPasswordException(accountName, password);
			}

			return foundAccount;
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
		/// Доступ к элементу коллекции по имени.
		/// </summary>
		/// <param name="name">Имя элемента коллекции.</param>
		/// <returns></returns>
		public new Account[] FindByName(string name)
		{
			InterMapObject[] res = base.FindByName(name);
			List<Account> resList = new List<Account>(res.Length);
			foreach (Account obj in res)
			{
				resList.Add(obj);
			}
			return resList.ToArray();
		}

		internal bool Remove(Account account)
		{
			// The account the project is currently logged in with cannot be removed; other
			// accounts are removed without checks.
			if ((OwnerProject != null) && (OwnerProject.CurrentAccount == account))
			{
				string errorString = string.Format(Messages.Str_Accounts_AccountUsed, account.Name);
				throw new Exception(errorString);
			}
			return base.Remove(account);
		}

		/// <summary>
		/// Перечислитель элементов коллекции.
		/// </summary>
		/// <returns></returns>
		public new IEnumerator<Account> GetEnumerator()
		{
			// The enumerator walks a copy, so the collection may be changed while a caller
			// iterates.
			return new InterMapEnumerator<Account>(this.ToArray());
		}

		/// <summary>
		/// Метод преобразует коллекцию в массив.
		/// </summary>
		/// <returns></returns>
		public Account[] ToArray()
		{
			List<Account> result = new List<Account>();
			foreach (InterMapObject interMapObject in List)
			{
				result.Add(interMapObject as Account);
			}
			return result.ToArray();
		}

	}
}
