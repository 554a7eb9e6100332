/*
 * Opens a map project through an IProjectProvider and puts the result in Project. Execute picks a
 * path from the provider's init string. For ".itm", or when the provider is exactly
 * RESTProjectProvider, it loads a data block, raises PasswordRequired if the block needs a
 * password, deserializes the project, raises LoginRequired if registration is required, and then
 * calls ProjectManager.OnOpen. For ".itmj" it reads UTF-8 JSON with Newtonsoft.Json, and any other
 * extension throws. OnStart runs before the first progress report and OnFinish always runs in the
 * finally block. OnExecuted runs only after a project is loaded and the provider is attached to
 * it, so returning early or a caught error skips it.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using Cylevo.Sys;
using Cylevo.InterMap;
using Cylevo.InterMap.ProjectProviders;
using Cylevo.InterMap.Resources;
using Cylevo.InterMap.Managers;
using Newtonsoft.Json;

namespace Cylevo.InterMap.Commands
{
	/// <summary>
	/// Команда для открытия ГИС-проекта.
	/// </summary>
	public class ProjectOpenCommand : CommandBase
	{
		//--------------------------------------------------------------------
		// Типы
		//--------------------------------------------------------------------
		/// <summary>
        /// Аргументы события- запрос пароля.
        /// </summary>
		public class PasswordRequiredEventArgs : NeedHandlerEventArgs
		{
			//--------------------------------------------------------------------
			// Storage
			//--------------------------------------------------------------------
			private string password = string.Empty;
			/// <summary>
			/// Set only by the constructor; the ProjectName property exposes it read-only.
			/// </summary>
			private string projectName = string.Empty;

			//--------------------------------------------------------------------
			// Constructors
			//--------------------------------------------------------------------
			public PasswordRequiredEventArgs(string projectName)
			{
				// Execute passes ProjectProvider.ToString() here so the handler can tell the user
				// which project is asking.
				this.projectName = projectName;
			}

			//--------------------------------------------------------------------
			// Properties
			//--------------------------------------------------------------------
			//Pwd
			public string Password
			{
				get
				{
					return this.password;
				}
				set
				{
					// Written by the PasswordRequired handler. Execute reads it only after the
					// handler has set Handled and left Cancel unset; otherwise it stays empty.
					this.password = value;
				}
			}
			//Name of map
			public string ProjectName
			{
				get
				{
					return this.projectName;
				}
			}
		}

		/// <summary>
        /// Аргументы события- запрос имени пользователя и пароля.
        /// </summary>
		public class LoginRequiredEventArgs : NeedHandlerEventArgs
		{
			//--------------------------------------------------------------------
			// Storage
			//--------------------------------------------------------------------
			private string userPassword = string.Empty;
			/// <summary>
			/// Both credential fields start empty, and empty strings are what OnOpen receives when
			/// no login is asked for.
			/// </summary>
			private string userName = string.Empty;
			private string projectName = string.Empty;

			//--------------------------------------------------------------------
			// Constructors
			//--------------------------------------------------------------------
			public LoginRequiredEventArgs(string projectName)
			{
				this.projectName = projectName;
			}

			//--------------------------------------------------------------------
			// Properties
			//--------------------------------------------------------------------
			//Pwd
			public string UserPassword
			{
				get
				{
					return this.userPassword;
				}
				set
				{
					// Written by the LoginRequired handler and read by Execute only when the event
					// is handled and not cancelled.
					this.userPassword = value;
				}
			}
			//User
			public string UserName
			{
				get
				{
					return this.userName;
				}
				set
				{
					this.userName = value;
				}
			}
			//Name of map
			public string ProjectName
			{
				get
				{
					return this.projectName;
				}
			}
		}

		//--------------------------------------------------------------------
		// Consts
		//--------------------------------------------------------------------
		protected const string EVENT_PASSWORD_REQUIRED = "PasswordRequired";
		/// <summary>
		/// Put into the EventNotHandled exception message to name the event that had no subscriber
		/// or was left unhandled.
		/// </summary>
		protected const string EVENT_LOGIN_REQUIRED = "LoginRequired";

		
		//--------------------------------------------------------------------
		// Свойства
		//--------------------------------------------------------------------
		//
		// PropertyGroup
		//

		//--------------------------------------------------------------------
		// Указатель на открываемый проект.
		public Project Project { get; set; }
		//Провайдер для открытия проекта.
		public IProjectProvider ProjectProvider { get; set; }

		//--------------------------------------------------------------------
		// Методы
		//--------------------------------------------------------------------
		public override void Execute()
		{
			try
			{
				// The provider's ToString() is formatted into the progress text shown for every
				// step of the open.
				string progressText = string.Format(Messages.ProjectOpenCommand_Progress, ProjectProvider) ;
				Trace.TraceInformation("Открываем проект '"+ProjectProvider.InitString+"'...");

				//Обязательный вызов
				OnStart();

				// The second argument rises 0, 1, 2 through the block loading steps while the
				// first stays 2.
				OnProgress(new ProgressEventArgs(2,0,progressText));

				// The extension test is an exact, case-sensitive string comparison, so ".ITM"
				// falls through to the unknown-type throw. The type test uses equality, so a
				// subclass of RESTProjectProvider does not match.
				if (Path.GetExtension(ProjectProvider.InitString) == ".itm"
					|| (ProjectProvider.GetType() == typeof(RESTProjectProvider)))
				{
					//Загрузка блока данных
					var block = ProjectProvider.LoadDataBlock();
					// A null or empty block ends Execute quietly: Project is not assigned and
					// OnExecuted is skipped, but the finally block still calls OnFinish.
					if (block == null || block.Length == 0)
					{
						return;
					}

					OnProgress(new ProgressEventArgs(2,1,progressText));
					
					//password
					string password = string.Empty;
					// The password is checked on the raw block because FromDataBlock needs it to
					// deserialize.
					if (ProjectManager._PasswordRequired(block))
					{
						//Создадим аргументы события
						var args = new PasswordRequiredEventArgs(ProjectProvider.ToString());
						if (this.PasswordRequired != null)
						{
							// The event is raised with a null sender; the handler gets only the
							// args.
							this.PasswordRequired(null,args);

							// A handler must set Handled even when it cancels; if it does not,
							// Execute treats this as a program error and throws.
							if (!args.Handled)
							{
								//Инициируем исключение (ошибка в архитектуре программы)
								throw new Exception(string.Format(Exceptions.EventNotHandled,EVENT_PASSWORD_REQUIRED,this));
							}

							if (args.Cancel)
							{
								// Cancelling the password prompt returns without touching Project,
								// so it keeps any earlier value.
								return;
							}

							password = args.Password;
						}		
						else
						{
							//Инициируем исключение (ошибка в архитектуре программы)
							throw new Exception(string.Format(Exceptions.EventNotHandled,EVENT_PASSWORD_REQUIRED,this));
						}
					}

					//Десериализуем проект
					OnProgress(new ProgressEventArgs(2,2,progressText));
					// The password is the empty string when the block does not require one.
					Project = ProjectManager.FromDataBlock(block, password);


					string userName = string.Empty;
					string userPassword = string.Empty;
					// The login prompt comes after deserialization because RegistrationRequired
					// inspects the loaded Project.
					if (ProjectManager.RegistrationRequired(Project))
					{
						//Создадим аргументы события
						var args = new LoginRequiredEventArgs(ProjectProvider.ToString());
						if (this.LoginRequired != null)
						{
							this.LoginRequired(null,args);

							if (!args.Handled)
							{
								//Инициируем исключение (ошибка в архитектуре программы)
								throw new Exception(string.Format(Exceptions.EventNotHandled,EVENT_LOGIN_REQUIRED,this));
							}

							if (args.Cancel)
							{
								// Cancelling the login clears the already deserialised project;
								// OnOpen and the provider assignment are skipped.
								Project = null;
								return;
							}

							userPassword = args.UserPassword;
							userName = args.UserName;
						}
						else
						{
							//Инициируем исключение (ошибка в архитектуре программы)
							throw new Exception(string.Format(Exceptions.EventNotHandled,EVENT_LOGIN_REQUIRED,this));
						}
					}

					// The credentials are empty strings when the project needed no registration.
					ProjectManager.OnOpen(Project, userName, userPassword); 
				}
				else if (Path.GetExtension(ProjectProvider.InitString) == ".itmj")
				{
					// PreserveReferencesHandling.All writes and reads shared objects through
					// $id/$ref, so an object referenced in several places is rebuilt as one
					// instance. StringEnumConverter reads enums stored by name.
					var settings = new JsonSerializerSettings()
					{
						PreserveReferencesHandling = PreserveReferencesHandling.All,
						Formatting = Formatting.Indented,
                        ContractResolver = new ContractResolverWithPrivates(),
						Converters ={new ProjectConverter(), new Newtonsoft.Json.Converters.StringEnumConverter()}
                    };
                    // A missing file throws FileNotFoundException, which is caught below and
                    // reported through OnError.
                    string json = File.ReadAllText(ProjectProvider.InitString, Encoding.UTF8);

					Project = JsonConvert.DeserializeObject<Project>(json, settings);
					// Clears change flags so that a freshly loaded project does not start out
					// looking modified.
					Project.MarkAllClean();
				}
				else
				{
					// A plain Exception matches none of the specific catches, so it is rethrown
					// after OnFinish runs.
					throw new Exception("Неизвестный тип картографического проекта '"+ProjectProvider.InitString+"'!");
				}

				// Both successful branches reach this line, so every opened project keeps a link
				// to the provider that loaded it.
				Project.ProjectProvider = this.ProjectProvider;
				
				Trace.TraceInformation("Проект загружен");

				// Reached only on success; every early return and every caught exception skips it.
				OnExecuted();
			}
			catch(OperationCanceledException)
			{
				// Cancellation clears the result without calling OnError.
				this.Project = null;				
			}
			catch(ITMException ex)
			{
				Project = null;				
				// Expected load errors are reported through OnError and not rethrown, and Project
				// is cleared first so no half-loaded project remains.
				OnError(ex);
			}
			catch (FileNotFoundException fnfEx)
			{
				Project = null;
				OnError(fnfEx);
			}
			catch
			{
				//Выбросим исключение дальше.
				throw;
			}
			finally
			{
				//Обязательный вызов
				OnFinish();
			}
		}

		//--------------------------------------------------------------------
        // События
        //--------------------------------------------------------------------
		public event EventHandler<PasswordRequiredEventArgs> PasswordRequired;
		/// <summary>
		/// Subscribers are needed only for projects that ask for a login or a password, but in
		/// those cases a missing subscriber makes Execute throw.
		/// </summary>
		public event EventHandler<LoginRequiredEventArgs> LoginRequired;
	}
}
