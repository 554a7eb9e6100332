using System;
using System.Xml.Serialization;

namespace Cylevo.CS3.Model.Common
{
    #region Class: TaskNotification

    /// <summary>
    /// Уведомление задачи.
    /// </summary>
    public class TaskNotification
    {
        #region Properties: Public

        /// <summary>
        /// Идентификатор уведомления.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Краткое описание уведомления.
        /// </summary>
        public string Summery { get; set; }

        /// <summary>
        /// Описание уведомления.
        /// </summary>
        public string Details { get; set; }

        /// <summary>
        /// Серьезность уведомления.
        /// </summary>
        public TaskNotificationSeverity Severity { get; set; }

        #endregion

        #region Methods: Public

        /// <summary>
        /// Возвращает строку, для отладки.
        /// Общий формат:
        /// Id - Severity - Summery - Details
        /// </summary>
        /// <returns>Строка, для отладки.</returns>
        public override string ToString()
        {
            // Builds "Id; S[; Summery][; Details]", for example "W1; E; Timeout". Id is printed as
            // "null" or "empty" so a missing Id stays visible, and Severity always gets a slot.
            var sb = new System.Text.StringBuilder();

            if (Id == null)
            {
                sb.Append("null");
            }
            else if (Id == String.Empty)
            {
                sb.Append("empty");
            }
            else
            {
                sb.Append(Id);
            }

            sb.Append("; ");

            // Known severities shrink to one letter. Any other enum value falls through to its
            // name or number, so adding a severity needs no change here.
            switch (Severity)
            {
                case TaskNotificationSeverity.Information:
                    sb.Append("I");
                    break;
                case TaskNotificationSeverity.Warning:
                    sb.Append("W");
                    break;
                case TaskNotificationSeverity.Error:
                    sb.Append("E");
                    break;
                default:
                    sb.Append(Severity);
                    break;
            }

            // A null or empty Summery or Details adds nothing, not even its separator, so empty
            // parts leave no trailing "; ".
            if (!String.IsNullOrEmpty(Summery))
            {
                sb.Append("; ");
                sb.Append(Summery);
            }

            if (!String.IsNullOrEmpty(Details))
            {
                sb.Append("; ");
                sb.Append(Details);
            }

            return sb.ToString();
        }

        #endregion
    }

    #endregion

    #region Class: TaskResult

    /// <summary>
    /// Результат выполнения задачи.
    /// </summary>
    /// <remarks>
    /// Чтобы получить результат, надо запустить необходимые вычисления.
    /// </remarks>
    public abstract class TaskResult : System.ComponentModel.INotifyPropertyChanged
    {
        #region Fields: Private

        /// <summary>
        /// Поле для свойства <see cref="Notifications"/>.
        /// </summary>
        System.Collections.Generic.List<TaskNotification> _Notifications =
            new System.Collections.Generic.List<TaskNotification>();

        #endregion

        #region Properties: Public

        /// <summary>
        /// Полученные уведомления.
        /// </summary>
        public System.Collections.Generic.List<TaskNotification> Notifications
        {
            get
            {
                return _Notifications;
            }
            // Only subclasses can swap the list. Reassigning the same instance raises no event,
            // and adding items through the Add methods never raises PropertyChanged.
            protected set
            {
                if (value == _Notifications)
                {
                    return;
                }

                _Notifications = value;

                OnPropertyChanged(nameof(Notifications));
            }
        }

        #endregion

        #region Methods: Public

        /// <summary>
        /// Добавляет информационное сообщение.
        /// </summary>
        /// <param name="id">Идентификатор сообщения.</param>
        /// <param name="summery">Краткое описание сообщения.</param>
        /// <param name="details">Описание сообщения.</param>
        public void AddInformation(string id, string summery, string details = null)
        {

            // Adds to whatever list Notifications currently returns. If a subclass set it to null,
            // this throws NullReferenceException.
            Notifications.Add(new TaskNotification()
            {
                Severity = TaskNotificationSeverity.Information,
                Id = id,
                Summery = summery,
                Details = details
            });
        }

        /// <summary>
        /// Добавляет предупреждение.
        /// </summary>
        /// <param name="id">Идентификатор сообщения.</param>
        /// <param name="summery">Краткое описание сообщения.</param>
        /// <param name="details">Описание сообщения.</param>
        public void AddWarning(string id, string summery, string details = null)
        {

            Notifications.Add(new TaskNotification()
            {
                Severity = TaskNotificationSeverity.Warning,
                Id = id,
                Summery = summery,
                Details = details
            });
        }

        /// <summary>
        /// Добавляет ошибку.
        /// </summary>
        /// <param name="id">Идентификатор сообщения.</param>
        /// <param name="summery">Краткое описание сообщения.</param>
        /// <param name="details">Описание сообщения.</param>
        public void AddError(string id, string summery, string details = null)
        {

            Notifications.Add(new TaskNotification()
            {
                Severity = TaskNotificationSeverity.Error,
                Id = id,
                Summery = summery,
                Details = details
            });
        }

        #endregion

        /// <summary>
        /// Вызывает событие <see cref="PropertyChanged" />.
        /// </summary>
        /// <param name="propertyName">Имя свойства.</param>
        protected virtual void OnPropertyChanged(
            [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // The handler is read once through ?., so a subscriber that detaches during the call
            // cannot cause a null dereference.
            this.PropertyChanged?.Invoke(
                this,
                new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Возникает, когда значение свойства объекта было изменено.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }

    #endregion

    #region Class: TaskStatus

    /// <summary>
    /// Статус выполнения задачи.
    /// </summary>
    public class TaskStatus
    {
        #region Properties

        /// <summary>
        /// Прогресс выполнения.
        /// </summary>
        /// <value>
        /// Не задан, если прогресс выполнения не указан.
        /// </value>
        public double? Progress { get; set; }

        /// <summary>
        /// Текстовое описание статуса задачи.
        /// </summary>
        public string StatusText { get; set; }

        /// <summary>
        /// Исключение, возникшее во время выполнения задачи.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// Признак завершения выполнения задачи.
        /// </summary>
        public bool IsCompleted { get; set; }

        /// <summary>
        /// Статус выполнения задачи.
        /// </summary>
        public TaskExecutionStatus Status { get; set; }

        #endregion
    }
    #endregion
}
