/*
 * Holds the fields of a license and converts between them and a key string of Name=value pairs
 * joined by ';'. One constructor parses a key through Parse and InitInstance and keeps the key
 * text as given. The other validates the fields directly and leaves the key null, so LicenseKey
 * builds it lazily with GetKey. Absent optional fields are stored as defaults (DateTime.MaxValue,
 * int.MaxValue, 0, null), and GetKey leaves out any field holding its default, so these defaults
 * survive a round trip through the key.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Text;
using System.Resources;


namespace Cylevo.Sys.Security
{
	public class License : System.ComponentModel.License
	{
		/// <summary>
		/// Names used as keys in the key string; StringDictionary stores its keys in lowercase, so
		/// lookups by these names ignore case.
		/// </summary>
		protected class ParseKeys
		{
			public const string USER_NAME = "UserName";
			public const string ORGANIZATION = "Organization";
			public const string PRODUCT_GROUP = "ProductGroup";
			public const string EXP_DATE = "ExpirationDate";
			public const string HW_HASH = "HardwareHash";
			public const string CLIENTS_COUNT = "ClientsCount";
			public const string LICENSE_ID = "LicenseID";
			
			private ParseKeys() {}
		}
		
		private const string ERR_EMPTY_KEY = "Ключ лицензии не может быть пустой строкой.";
		
		private LicenseProvider owner = null;
		private string		key = null;
		private string userName = null;
		private string organization = null;
		private string productGroup = null;
		private DateTime expDate = DateTime.Now;
		private string hwHash = string.Empty;
		private int clientsCount = 0;
		private int licenseID = 0;
		
		//-------------------------------------------------------

		public License(LicenseProvider owner, string key)
		{
			this.owner = owner;
			this.key = key;
					
			userName = null;
			organization = null;
			productGroup = null;
			expDate = DateTime.Now;
			hwHash = string.Empty;
			clientsCount = 0;
			licenseID = 0;
			
			// Parse throws on a null or empty key; InitInstance then sets every field, overwriting
			// the defaults assigned above.
			InitInstance(Parse(key));
		}

		//-------------------------------------------------------

		public License(string userName, string organization, DateTime expDate, string hwHash, int clientsCount, int licenseID) 
			: this(userName, organization, null, expDate, hwHash, clientsCount, licenseID) 
		{}

		//-------------------------------------------------------

		public License(string userName, string organization, string productGroup, DateTime expDate, string hwHash, int clientsCount, int licenseID) 
		{
			// This constructor does not go through InitInstance, so its rules differ: here the
			// expiration date must lie in the future and clientsCount must be positive, whereas a
			// parsed key may omit both.
			if (userName == null || userName.Length == 0)
				throw new ArgumentNullException("userName", "Имя пользователя не может быть пустым.");
			
			if (expDate <= DateTime.Now)
				throw new ArgumentOutOfRangeException("expDate", "Дата окончания действия лицензии должна быть больше текущей даты."); 
							
			if (productGroup != null && productGroup.Length == 0)
				throw new ArgumentOutOfRangeException("productGroup", "Группа продуктов не может быть пустой строкой.");
			
			if (clientsCount <= 0)
				throw new ArgumentOutOfRangeException("clientsCount", "Количество клиентов должно быть больше нуля.");

			if (licenseID < 0)
				throw new ArgumentOutOfRangeException("licenseID", "Номер лицензии должен быть больше или равен нулю.");

			// '=' and ';' are the separators Parse splits on, so allowing them in these values
			// would break the pairs when GetKey output is parsed again.
			if (userName.Contains("=") || userName.Contains(";"))
				throw new ArgumentException("userName", "Имя пользователя не должно содержать символы '=' и ';'.");
			
			if (organization != null)
			{
				if (organization.IndexOf('=') != -1 || organization.IndexOf(';') != -1)
					throw new ArgumentException("organization", "Название организации не должно содержать символы '=' и ';'.");
			}
			
			// A null key makes LicenseKey build the key text with GetKey on its first read.
			key = null;
			
			this.userName = userName;
			this.organization = organization;
			this.expDate = expDate;
			this.productGroup = productGroup;
			this.hwHash = hwHash;
			this.clientsCount = clientsCount;
			this.licenseID = licenseID;
		}

		//-------------------------------------------------------

		private StringDictionary Parse(string key)
 		{
			if (key == null)
				throw new ArgumentNullException("key");
			if (key.Length == 0)
				throw new ArgumentException("key", ERR_EMPTY_KEY);

			StringDictionary parseTable = new StringDictionary();

			// Example: 'UserName=abc; ClientsCount=5' splits into two items, giving UserName ->
			// 'abc' and ClientsCount -> '5' once both sides of each pair are trimmed.
			string[] items = key.Split(';');
			foreach (string item in items)
			{
				// Only the first '=' splits an item, so a value may itself contain '='.
				int eqPos = item.IndexOf('=');
				
				string k = item.Substring(0, eqPos).Trim();
				string v = item.Substring(eqPos + 1, item.Length - eqPos - 1).Trim();
				
				// A repeated name overwrites the earlier value, so its last occurrence wins.
				parseTable[k] = v;
			}

			return parseTable;
 		}

		//-------------------------------------------------------

		protected string FormatKeyValueExpression(string key, string value) 
		{
			return string.Format("{0}={1}", key, value);
		}

		//-------------------------------------------------------

		protected virtual void InitInstance(StringDictionary parseTable) 
		{
			//
			// В качестве обязательных параметров в параметрах ключа указываются
			// имя пользователя - user-name и название организации - organization
			// остальные параметры являются не обязательными
			//
			if (!parseTable.ContainsKey(ParseKeys.USER_NAME))
				throw new InvalidLicenseKeyException();
			
			// UserName is the only required pair; the InvalidLicenseKeyException thrown above when
			// it is absent is what LicenseProvider._CreateLicense turns into a LicenseException or
			// a null result.
			userName = parseTable[ParseKeys.USER_NAME];
			//
			// Необязательные параметры
			//
			if (parseTable.ContainsKey(ParseKeys.ORGANIZATION))
				organization = parseTable[ParseKeys.ORGANIZATION];
			else
				organization = null;
			
			// The date must be exactly in dd.MM.yyyy form, matching what GetKey writes; no date
			// means no expiry, stored as DateTime.MaxValue.
			if (parseTable.ContainsKey(ParseKeys.EXP_DATE))
				expDate = DateTime.ParseExact(parseTable[ParseKeys.EXP_DATE], "dd.MM.yyyy", null);
			else
				expDate = DateTime.MaxValue;
			
			if (parseTable.ContainsKey(ParseKeys.PRODUCT_GROUP))
				productGroup = parseTable[ParseKeys.PRODUCT_GROUP];
			else
				productGroup = null;
			
			if (parseTable.ContainsKey(ParseKeys.HW_HASH))
				hwHash = parseTable[ParseKeys.HW_HASH];
			else
				hwHash = null;
			
			// A missing ClientsCount means no limit, stored as int.MaxValue, which GetKey then
			// leaves out of the key.
			if (parseTable.ContainsKey(ParseKeys.CLIENTS_COUNT))
				clientsCount = int.Parse(parseTable[ParseKeys.CLIENTS_COUNT]);
			else
				clientsCount = int.MaxValue;

			if (parseTable.ContainsKey(ParseKeys.LICENSE_ID))
				licenseID = int.Parse(parseTable[ParseKeys.LICENSE_ID]);
			else
				licenseID = 0;
		}

		//-------------------------------------------------------
		
		protected virtual string GetKey() 
		{
			// Rebuilds the key from the current values in a fixed order: user name, organization,
			// expiration date, product group, hardware hash, clients count, license ID.
			StringBuilder keyExpr = new StringBuilder();
			
			keyExpr.Append(FormatKeyValueExpression(ParseKeys.USER_NAME, UserName));
			keyExpr.Append(';');
			
			if (Organization != null)
			{
				keyExpr.Append(FormatKeyValueExpression(ParseKeys.ORGANIZATION, Organization));
				keyExpr.Append(';');
			}

			// Compares dates as text so that an expiration on the DateTime.MaxValue day, meaning
			// no limit, is left out; the date is written without its time of day.
			if (ExpirationDate.ToShortDateString() != DateTime.MaxValue.ToShortDateString())
			{
				keyExpr.Append(FormatKeyValueExpression(ParseKeys.EXP_DATE, ExpirationDate.ToString("dd.MM.yyyy")));
				keyExpr.Append(';');
			}
			
			if (productGroup != null)
			{
				keyExpr.Append(FormatKeyValueExpression(ParseKeys.PRODUCT_GROUP, ProductGroup));
				keyExpr.Append(';');
			}
				
			if (HardwareHash != null)
			{
				keyExpr.Append(FormatKeyValueExpression(ParseKeys.HW_HASH, HardwareHash));
				keyExpr.Append(';');
			}
			
			if (ClientsCount != int.MaxValue)
			{
				keyExpr.Append(FormatKeyValueExpression(ParseKeys.CLIENTS_COUNT, ClientsCount.ToString()));
				keyExpr.Append(';');
			}

			if (licenseID != 0)
			{
				keyExpr.Append(FormatKeyValueExpression(ParseKeys.LICENSE_ID, licenseID.ToString()));
				keyExpr.Append(';');
			}
			
			// Every pair is followed by ';' and Trim drops the last one: for UserName 'abc' and
			// ClientsCount 5 the result is 'UserName=abc;ClientsCount=5'.
			return keyExpr.ToString().Trim(';');
		}

		//-------------------------------------------------------
		
		#region Members
		
		public override void Dispose()
		{
		}
		
		#endregion Members

		#region Properties

		/// <summary>
		/// Returns the key text passed to the parsing constructor, or builds and caches it with
		/// GetKey for a license created from fields.
		/// </summary>
		public override string LicenseKey 
		{
			get 
			{
				if (key == null)
					key = GetKey();
				return key;
			}
		}

		public string UserName
		{
			get { return userName; }
		}

		public string Organization
		{
			get { return organization; }
		}

		public string ProductGroup
		{
			get { return productGroup; }
		}

		public DateTime ExpirationDate
		{
			get { return expDate; }
		}

		public string HardwareHash
		{
			get { return hwHash; }
		}

		public int ClientsCount
		{
			get { return clientsCount; }
		}

		public int LicenseID
		{
			get { return licenseID; }
		}
		
		#endregion Properties
	}
}
