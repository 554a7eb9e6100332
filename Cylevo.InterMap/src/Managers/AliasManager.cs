/*
 * Keeps display aliases for the owning project as a three-level tree of storages, their tables and
 * the tables' fields, matched by trimmed names. GenerateFullTree mirrors the project's storages,
 * layer DataTables and columns into the tree, giving new entries an alias equal to their name.
 * SetFieldAlias and ApplyShablons change aliases, and alias changes raise the project's Changed
 * flag through the nested objects' setters. Save first drops fields whose alias equals their name,
 * then writes the tree as a binary buffer that Load reads back; GetObjectData and the
 * deserialization constructor carry that buffer under the ALIASMANAGER key. GetFieldAlias answers
 * lookups and falls back to the raw field name.
 */
using Cylevo.Diagnostics;
using Cylevo.InterMap.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using Log = Cylevo.Diagnostics.Log;

namespace Cylevo.InterMap.Managers
{
    /// <summary>
    /// Псевдонимы объектов для того, чтобы изначальные имена таблиц и полей
    /// не засоряли выдачу. Каждое поле может быть связано с алиасом один
    /// к одному, т.е. не может быть одной переменной, которую во всем
    /// проекте называть by, а на форме order.
    /// </summary>
    [Serializable]
    public class AliasManager : ISerializable
    {
        #region fields

        private static string extention = "als";
        private static string separater = ";";
        /// <summary>
        /// Key under which GetObjectData stores the byte buffer from Save and under which the
        /// deserialization constructor reads it back, so the two must stay equal.
        /// </summary>
        public static string ALIASMANAGER = "ALIASMANAGER";
        /// <summary>
        /// Manager-level flag, set by ApplyShablons and SetFieldAlias; it is separate from the
        /// per-object flags in AliasObject and from the project's own Changed flag.
        /// </summary>
        private bool changed;
        /// <summary>
        /// May be null: GenerateFullTree then does nothing and change propagation to the project is
        /// skipped. The deserialization constructor does not assign it, so it stays null until the
        /// Project property is set.
        /// </summary>
        private Project project;

        /// <summary>
        /// Если был вызван Edit, то ставим это значение. Чтобы при закрытии проекта определить, что нужно
        /// его сохранить.  
        /// </summary>
        public bool Changed
        {
            get
            {
                return changed;
            }
            set
            {
                changed = value;
            }
        }

        /// <summary>
        /// Владелец менеджера псевдонимов.
        /// </summary>
        public Project Project
        {
            get
            {
                return project;
            }
            set
            {
                project = value;
            }
        }


        /// <summary>
        /// Root of the tree. Load and DeleteTree replace the whole list, so a reference to the old
        /// list held elsewhere no longer reflects the manager after those calls.
        /// </summary>
        public List<AliasStorage> Storages { get; private set; } = new List<AliasStorage>();

        #endregion fields

        #region .ctor

        /// <summary>
        /// The tree starts empty; GenerateFullTree or Load fills it.
        /// </summary>
        public AliasManager(Project project)
        {
            this.project = project;
            Storages = new List<AliasStorage>();
        }

        #endregion .ctor

        #region SerializationCtx

        /// <summary>
        /// Сериализация альясов.
        /// </summary>
        /// <param name="information"></param>
        /// <param name="context"></param>
        public AliasManager(SerializationInfo information, StreamingContext context)
        {
            // Only SerializationException is caught here. If reading the value fails, Storages
            // stays the empty list from the property initializer. An exception thrown by Load
            // itself, such as EndOfStreamException on a short buffer, is not caught and leaves
            // this block.
            try
            {
                Log.Debug("ALIAS CONSTRUCTOR");
                var buffer = (byte[])information.GetValue(ALIASMANAGER, typeof(byte[]));
                Load(buffer);
            }
            catch (SerializationException e)
            {
                // Не удалось сериализовать объект так как он не корректно написан
                // или объекты с разных версий
                e.LogError("DESERIALIZATION ERROR IN ALIAS MANAGER");
            }
        }

        #endregion SerializationCtx

        #region methods

        /// <summary>
        /// Проверям, есть ли в данном алиас-менеджере таблица
        /// </summary>
        /// <param name="storageName"></param>
        /// <returns></returns>
        private bool ContainsStorage(string storageName)
        {
            // Uses the trimmed comparison, so "Roads " and "Roads" count as the same storage;
            // callers check here before calling GetStorageByStorageName, which throws when nothing
            // matches.
            foreach (AliasStorage aliasStorage in Storages)
            {
                if (StringsEquals(aliasStorage.Name, storageName))
                {
                    return true;
                }
            }

            return false;
        }

        private void DeleteUnusefulFields()
        {
            // Local flag, so the project is marked changed only when at least one field was
            // actually removed; the manager's own changed field is not touched.
            bool changed_ = false;
            var list = new List<AliasField>();

            foreach (AliasStorage aliasStorage in Storages)
            {
                foreach (AliasTable aliasTable in aliasStorage.Tables)
                {
                    // Removals are collected first and applied after the inner loop, because
                    // removing from a List while a foreach enumerates it throws
                    // InvalidOperationException.
                    list.Clear();
                    foreach (AliasField aliasField in aliasTable.Fields)
                    {
                        // A field whose alias equals its name after trimming carries no
                        // information. For example, name "Height" with alias "Height " is removed,
                        // while name "Height" with alias "Building height" is kept.
                        if (!aliasField.IsUseful)
                        {
                            list.Add(aliasField);
                            changed_ = true;
                        }
                    }

                    foreach (AliasField aliasField in list)
                    {
                        aliasTable.Fields.Remove(aliasField);
                    }
                }
            }

            // Если имеется владелец псевдонимов, то ставим флажок о том,
            // что нужно его сохранить.

            if (project != null)
            {
                if (changed_)
                {
                    project.Changed = true;
                }
            }
        }

        /// <summary>
        /// Получаем хранилище по его имени
        /// </summary>
        /// <param name="storageName"></param>
        /// <returns></returns>
        private AliasStorage GetStorageByStorageName(string storageName)
        {
            // Same trimmed matching as ContainsStorage and returns the first match. It throws
            // IndexOutOfRangeException when no storage matches, so callers must check
            // ContainsStorage first.
            foreach (AliasStorage aliasStorage in Storages)
            {
                if (StringsEquals(aliasStorage.Name, storageName))
                {
                    return aliasStorage;
                }
            }

            throw new IndexOutOfRangeException();
        }

        /// <summary>
        /// Тримим строки и сравниваем для того, чтобы не было альясов типа AverageFieldHeight и AverageFieldHeight_
        /// из-за невидимых во время работы
        /// различий из-за потерь в точности трансформации и тому подобное...)
        /// </summary>
        /// <param name="s1"></param>
        /// <param name="s2"></param>
        /// <returns></returns>
        private static bool StringsEquals(string s1, string s2)
        {
            // Only leading and trailing whitespace is ignored; case still matters, so "Name" and
            // "name" differ. A null argument throws NullReferenceException from Trim.
            return s1.Trim() == s2.Trim();
        }

        /// <summary>
        /// Говорим, что данные pairs определяют соответствия между именем
        /// поля (name) и его псевдонимом (huminReadable).
        /// </summary>
        /// <param name="pairs"></param>
        public void ApplyShablons(AliasField[] pairs)
        {
            // Each pair is applied to every table in every storage that already holds a field with
            // a trimmed-equal name, which keeps one alias per field name across the project. Pairs
            // whose name matches no field are ignored, and a later pair with the same name
            // overwrites an earlier one. For example, ("by", "Order") renames "by" in every table
            // that has it.
            for (int i = 0; i < pairs.Length; i++)
            {
                foreach (AliasStorage aliasStorage in Storages)
                {
                    foreach (AliasTable aliasTable in aliasStorage.Tables)
                    {
                        if (aliasTable.ContainsField(pairs[i].Name))
                        {
                            // Cannot throw here, because ContainsField just confirmed the field
                            // exists under the same trimmed comparison.
                            AliasField field = aliasTable.GetFieldByFieldName(pairs[i].Name);

                            // The Alias setter also marks the field and, when present, the project
                            // as changed.
                            field.Alias = pairs[i].Alias;
                            changed = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Удаляем дерево
        /// </summary>
        public void DeleteTree()
        {
            // Every custom alias is discarded. The tree is rebuilt from the project with aliases
            // equal to names, and it stays empty when there is no project.
            this.Storages = null;
            this.Storages = new List<AliasStorage>();
            GenerateFullTree();
        }

        /// <summary>
        /// Генерим всё дерево слоёв и полей
        /// </summary>
        public void GenerateFullTree()
        {
            if (project == null)
            {
                return;
            }

            try
            {
                // Storage names are trimmed both for the lookup and for the new entry, so existing
                // entries and new ones follow the same key.
                foreach (Storage storage in this.project.Storages)
                {
                    AliasStorage aliasStorage;

                    if (!ContainsStorage(storage.Name.Trim()))
                    {
                        aliasStorage = new AliasStorage(storage.Name.Trim(), this);
                        Storages.Add(aliasStorage);
                    }
                    else
                    {
                        aliasStorage = GetStorageByStorageName(storage.Name.Trim());
                    }

                    // Layers that share a DataTable name within a storage merge into one
                    // AliasTable, and their columns are added to it.
                    foreach (Layer layer in storage.Layers)
                    {
                        AliasTable aliasTable;
                        DataTable dataTable = layer.DataTable;
                        string tableName = dataTable.TableName.Trim();

                        if (!aliasStorage.ContainsTable(tableName))
                        {
                            aliasTable = new AliasTable(tableName, this);
                            aliasStorage.Tables.Add(aliasTable);
                        }
                        else
                        {
                            aliasTable = aliasStorage.GetTableByTableName(tableName);
                        }

                        foreach (DataColumn column in dataTable.Columns)
                        {
                            // Only missing columns are added, so aliases already set survive a
                            // regeneration. New fields have alias equal to name, so IsUseful is
                            // false and the next Save prunes them unless they are renamed first.
                            if (!aliasTable.ContainsField(column.ColumnName.Trim()))
                            {
                                AliasField aliasField = new AliasField(column.ColumnName.Trim(), column.ColumnName.Trim(), this);
                                aliasTable.Fields.Add(aliasField);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so the tree can be left partly built,
                // with the storages and tables processed before the failure.
                e.LogError("ALIAS EXCEPTION ");
            }
        }

        /// <summary>
        /// Возвращаем псевдоним
        /// </summary>
        /// <param name="storageName"></param>
        /// <param name="tableName"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public string GetFieldAlias(string storageName, string tableName, string fieldName)
        {
            // Names are compared with plain ==, so unlike the trimmed lookups, a name with
            // surrounding spaces does not match here. The first hit in storage, table, field order
            // wins. For example, ("S", "T", "by") returns "Order" when that field is aliased, and
            // "by" when no field matches.
            foreach (AliasStorage aliasStorage in this.Storages)
            {
                if (aliasStorage.Name == storageName)
                {
                    foreach (AliasTable aliasTable in aliasStorage.Tables)
                    {
                        if (aliasTable.Name == tableName)
                        {
                            foreach (AliasField aliasField in aliasTable.Fields)
                            {
                                if (aliasField.Name == fieldName)
                                {
                                    return aliasField.Alias;
                                }
                            }
                        }
                    }
                }
            }

            // Если не нашли псевдоним, то возвращаем просто fieldName
            return fieldName;
        }

        /// <summary>
        /// Сериализуем псевдонимы
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Save prunes fields without a real alias as a side effect, so serializing the manager
            // changes the tree and can raise the project's Changed flag.
            try
            {
                Log.Debug("ALIAS SERIALIZATION");
                byte[] buffer = Save();
                info.AddValue(ALIASMANAGER, buffer, typeof(byte[]));
            }
            catch (SerializationException e)
            {
                e.LogError("ERROR IN SERIALIZATION");
            }
        }

        /// <summary>
        /// Загрузка сериализованных псевдонимов
        /// </summary>
        /// <param name="buffer"></param>
        public void Load(byte[] buffer)
        {
            // The current tree is replaced before reading. Each storage is added only after all
            // its tables are read, so if the buffer ends early, the storages read completely
            // before that point remain.
            Storages = new List<AliasStorage>();
            Log.Debug("LOAD ALIAS");

            using (MemoryStream ms = new MemoryStream(buffer))
            {
                using (BinaryReader br = new BinaryReader(ms))
                {
                    int storagesCount = br.ReadInt32();

                    for (int i = 0; i < storagesCount; i++)
                    {
                        string storageName = br.ReadString();
                        string storageAlias = br.ReadString();
                        int tablesCount = br.ReadInt32();

                        // The stored table count is used only as the initial capacity of the list.
                        AliasStorage aliasStorage = new AliasStorage(storageName.Trim(), storageAlias.Trim(), tablesCount, this);

                        for (int j = 0; j < tablesCount; j++)
                        {
                            string tableName = br.ReadString();
                            string tableAlias = br.ReadString();
                            int fieldsCount = br.ReadInt32();

                            AliasTable aliasTable = new AliasTable(tableName.Trim(), tableAlias.Trim(), fieldsCount, this);

                            for (int k = 0; k < fieldsCount; k++)
                            {
                                string fieldName = br.ReadString();
                                string fieldAlias = br.ReadString();

                                // Pairs whose name and alias are trimmed-equal are skipped, so a
                                // table can hold fewer fields than fieldsCount.
                                if (!StringsEquals(fieldName, fieldAlias))
                                {
                                    AliasField aliasField = new AliasField(fieldName.Trim(), fieldAlias.Trim(), this);
                                    aliasTable.Fields.Add(aliasField);
                                }
                            }

                            aliasStorage.Tables.Add(aliasTable);
                        }

                        this.Storages.Add(aliasStorage);
                    }
                }
            }
        }

        /// <summary>
        /// Возвращаем все поля, плюс алиасы (если они есть)
        /// </summary>
        /// <returns></returns>
        public AliasField[] ReturnAllFields()
        {
            // Fields are merged across all storages and tables by their exact name, and the first
            // occurrence's alias wins. The returned objects are new copies: setting Alias on them
            // leaves the tree unchanged, but because they keep this manager as owner, it still
            // marks the project as changed.
            var fieldsDic = new Dictionary<string, AliasField>();

            foreach (AliasStorage aliasStorage in Storages)
            {
                foreach (AliasTable aliasTable in aliasStorage.Tables)
                {
                    foreach (AliasField aliasField in aliasTable.Fields)
                    {
                        if (!fieldsDic.ContainsKey(aliasField.Name))
                        {
                            fieldsDic.Add(aliasField.Name, new AliasField(aliasField.Name, aliasField.Alias, this));
                        }
                    }
                }
            }

            Log.Debug(fieldsDic.Count.ToString());

            AliasField[] ret = new AliasField[fieldsDic.Values.Count];
            fieldsDic.Values.CopyTo(ret, 0);

            return ret;
        }

        /// <summary>
        /// Сохраняем псевдонимы
        /// </summary>
        /// <returns></returns>
        public byte[] Save()
        {
            Log.Debug("SAVE ALIAS");
            byte[] buffer = new byte[0];

            // Pruning runs before writing, so only fields with a real alias reach the buffer.
            // Storages and tables are still written even when they end up with no fields.
            DeleteUnusefulFields();

            // Layout: an Int32 storage count; for each storage, its name and alias as
            // length-prefixed strings and an Int32 table count; for each table, its name, alias
            // and Int32 field count; for each field, its name then its alias. Example: storage S
            // with table T holding field by→Order writes 1, S, S, 1, T, T, 1, by, Order. Load
            // reads exactly this order.
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    // Количество слоёв или хранилищ
                    bw.Write(Convert.ToInt32(this.Storages.Count));

                    foreach (AliasStorage aliasStorage in Storages)
                    {
                        bw.Write(aliasStorage.Name);
                        bw.Write(aliasStorage.Alias);

                        Log.Debug(aliasStorage.Name);

                        // Количество полей или таблиц
                        bw.Write(Convert.ToInt32(aliasStorage.Tables.Count));

                        foreach (AliasTable aliasTable in aliasStorage.Tables)
                        {
                            bw.Write(aliasTable.Name);
                            Log.Debug(aliasTable.Name);
                            bw.Write(aliasTable.Alias);

                            // Количество полей
                            bw.Write(Convert.ToInt32(aliasTable.Fields.Count));

                            foreach (AliasField aliasField in aliasTable.Fields)
                            {
                                bw.Write(aliasField.Name);
                                Log.Debug(aliasField.Name);
                                bw.Write(aliasField.Alias);
                                Log.Debug(aliasField.Alias);
                            }
                        }
                    }
                }

                // The buffer is copied after the writer's using block has flushed and closed the
                // stream; MemoryStream.ToArray still works on a closed stream.
                buffer = ms.ToArray();
            }

            if (buffer.Length == 0)
            {
                Log.Debug("0 BYTES IN ALIAS SERIALIZATION!!!");
            }

            Log.Debug("SAVED ALIAS");
            return buffer;
        }

        /// <summary>
        /// A missing storage or table is created with its alias equal to its name, using the names
        /// as given rather than trimmed. A missing field is added only when its alias differs from
        /// its name. An existing field is overwritten even with an alias equal to its name, which
        /// makes the next Save prune it. The project and the manager are flagged as changed in
        /// every case.
        /// </summary>
        public void SetFieldAlias(string storageName, string tableName, string fieldName, string fieldAlias)
        {
            if (!ContainsStorage(storageName))
            {
                Storages.Add(new AliasStorage(storageName, this));
            }

            AliasStorage aliasStorage = GetStorageByStorageName(storageName);

            if (!aliasStorage.ContainsTable(tableName))
            {
                aliasStorage.Tables.Add(new AliasTable(tableName, this));
            }

            AliasTable aliasTable = aliasStorage.GetTableByTableName(tableName);

            if (!aliasTable.ContainsField(fieldName))
            {
                // For example, a new field "by" with alias "by " adds nothing, although the
                // storage and table may already have been created above.
                if (!StringsEquals(fieldName, fieldAlias))
                {
                    aliasTable.Fields.Add(new AliasField(fieldName, fieldAlias, this));
                }
            }
            else
            {
                AliasField aliasField = aliasTable.GetFieldByFieldName(fieldName);
                aliasField.Alias = fieldAlias;
            }

            // Если имеется владелец псевдонимов, то ставим флажок о том,
            // что нужно его сохранить.
            if (project != null)
            {
                project.Changed = true;
            }

            changed = true;
        }

        /// <summary>
        /// Показываем окно редактирования псевдонимов
        /// </summary>
        public void ShowEditor(Layer layer)
        {
            // The dialog is modal and is disposed as soon as it closes; the layer is passed on to
            // the form.
            using (FormAliasEditor formAliasEditor = new FormAliasEditor(this, layer))
            {
                formAliasEditor.ShowDialog();
            }
        }

        /// <summary>
        /// Merges the project's current layers into the tree before opening the modal dialog, so
        /// columns added since the last generation appear, while aliases already set are kept.
        /// </summary>
        public void ShowAliasesTree()
        {
            // Показываем только то, что есть в слоях
            GenerateFullTree();

            using (AliasTreeDialog aliasTreeDialog = new AliasTreeDialog(this))
            {
                aliasTreeDialog.ShowDialog();
            }
        }
        #endregion methods

        #region top level objects

        /// <summary>
        /// The base setters store nothing: they only set this object's flag and, when an owner with
        /// a project exists, the project's Changed flag. Each subclass stores the value in its own
        /// field and then calls the base setter. The base getters return an empty string.
        /// </summary>
        public abstract class AliasObject
        {
            protected bool changed;
            protected AliasManager ownerManager;

            public virtual string Alias
            {
                get { return string.Empty; }
                set
                {
                    changed = true;

                    if (ownerManager != null)
                    {
                        if (ownerManager.project != null)
                        {
                            ownerManager.project.Changed = true;
                        }
                    }
                }
            }

            public virtual string Name
            {
                get { return string.Empty; }
                set
                {
                    changed = true;

                    if (ownerManager != null)
                    {
                        if (ownerManager.project != null)
                        {
                            ownerManager.project.Changed = true;
                        }
                    }
                }
            }

            /// <summary>
            /// Per-object flag, raised by the Alias and Name setters.
            /// </summary>
            public bool Changed
            {
                get
                {
                    return changed;
                }
                set
                {
                    changed = value;
                }
            }
        }

        /// <summary>
        /// Псевдоним поля. single field alias definition.
        /// </summary>
        public class AliasField : AliasObject
        {
            private string fieldAlias = "";
            private string fieldName = "";

            /// <summary>
            /// Assigns the backing fields directly, bypassing the setters, so creating a field
            /// marks nothing as changed.
            /// </summary>
            public AliasField(string fieldName, string fieldAlias, AliasManager ownerManager)
            {
                this.fieldName = fieldName;
                this.fieldAlias = fieldAlias;
                this.ownerManager = ownerManager;
            }

            public override string Alias
            {
                get { return fieldAlias; }
                set
                {
                    fieldAlias = value;
                    base.Alias = value;
                }
            }

            public override string Name
            {
                get { return fieldName; }
                set
                {
                    fieldName = value;
                    base.Name = value;
                }
            }

            /// <summary>
            /// True only when alias and name differ after trimming. For example, "by"/"Order" is
            /// useful, while "by"/" by" is not. Both Load and Save rely on this test when deciding
            /// which fields to drop.
            /// </summary>
            public bool IsUseful
            {
                get
                {
                    return !AliasManager.StringsEquals(this.fieldAlias, this.fieldName);
                }
            }
        }

        /// <summary>
        /// Псевдоним слоя или таблицы - таблица - это, например, описание зданий, 
        /// а слой - это некая визуализация этой таблицы.
        /// </summary>
        public class AliasStorage : AliasObject
        {
            private string storageAlias = "";
            private string storageName = "";

            /// <summary>
            /// tablesCount only sets the initial capacity of Tables; it does not create any
            /// entries.
            /// </summary>
            public AliasStorage(string storageName, string storageAlias, int tablesCount, AliasManager ownerManager)
            {
                this.storageName = storageName;
                this.storageAlias = storageAlias;
                this.Tables = new List<AliasTable>(tablesCount);
                this.ownerManager = ownerManager;
            }

            public AliasStorage(string storageName, string storageAlias, AliasManager ownerManager)
            {
                this.storageName = storageName;
                this.storageAlias = storageAlias;
                this.Tables = new List<AliasTable>();
                this.ownerManager = ownerManager;
            }

            /// <summary>
            /// Used when the tree is generated or extended, so the alias starts out equal to the
            /// name.
            /// </summary>
            public AliasStorage(string storageName, AliasManager ownerManager)
            {
                this.storageName = storageName;
                this.storageAlias = storageName;
                this.Tables = new List<AliasTable>();
                this.ownerManager = ownerManager;
            }

            /// <summary>
            /// Проверяем, есть ли таблица в данном слое
            /// </summary>
            /// <param name="tableName"></param>
            /// <returns></returns>
            public bool ContainsTable(string tableName)
            {
                // Trimmed comparison, shared with GetTableByTableName; check here first, because
                // that method throws when nothing matches.
                foreach (AliasTable aliasTable in Tables)
                {
                    if (AliasManager.StringsEquals(aliasTable.Name, tableName))
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Returns the first trimmed-equal table, or throws IndexOutOfRangeException when there
            /// is none.
            /// </summary>
            public AliasTable GetTableByTableName(string tableName)
            {
                foreach (AliasTable aliasTable in Tables)
                {
                    if (AliasManager.StringsEquals(aliasTable.Name, tableName))
                    {
                        return aliasTable;
                    }
                }

                throw new IndexOutOfRangeException();
            }

            public override string Alias
            {
                get
                {
                    return storageAlias;
                }
                set
                {
                    storageAlias = value;
                    base.Alias = value;
                }
            }

            public override string Name
            {
                get
                {
                    return storageName;
                }
                set
                {
                    storageName = value;
                    base.Name = value;
                }
            }

            /// <summary>
            /// Вложенные псевдонимы - таблицы, атрибутивно структурирующие данный слой или таблицу
            /// </summary>
            public List<AliasTable> Tables { get; set; }
        }

        #endregion top level objects

        #region tables abstractions

        /// <summary>
        /// Псевдоним таблицы
        /// </summary>
        public class AliasTable : AliasObject
        {
            private string tableAlias = "";
            private string tableName = "";

            /// <summary>
            /// fieldsCount only sets the initial capacity of Fields.
            /// </summary>
            public AliasTable(string tableName, string tableAlias, int fieldsCount, AliasManager ownerManager)
            {
                this.tableName = tableName;
                this.tableAlias = tableAlias;
                Fields = new List<AliasField>(fieldsCount);
                this.ownerManager = ownerManager;
            }

            public AliasTable(string tableName, string tableAlias, AliasManager ownerManager)
            {
                this.tableName = tableName;
                this.tableAlias = tableAlias;
                Fields = new List<AliasField>();
                this.ownerManager = ownerManager;
            }
            /// <summary>
            /// Alias starts equal to the name, as it does for generated storages.
            /// </summary>
            public AliasTable(string tableName, AliasManager ownerManager)
            {
                this.tableName = tableName;
                tableAlias = tableName;
                Fields = new List<AliasField>();
                this.ownerManager = ownerManager;
            }

            /// <summary>
            /// Проверяем, есть ли поле в таблице
            /// </summary>
            /// <param name="fieldName"></param>
            /// <returns></returns>
            public bool ContainsField(string fieldName)
            {
                // Trimmed comparison, shared with GetFieldByFieldName, so the two always agree on
                // whether a field exists.
                foreach (AliasField aliasField in Fields)
                {
                    if (AliasManager.StringsEquals(aliasField.Name, fieldName))
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Returns the first trimmed-equal field, or throws IndexOutOfRangeException when there
            /// is none.
            /// </summary>
            public AliasField GetFieldByFieldName(string fieldName)
            {
                foreach (AliasField aliasField in Fields)
                {
                    if (AliasManager.StringsEquals(aliasField.Name, fieldName))
                    {
                        return aliasField;
                    }
                }

                throw new IndexOutOfRangeException();
            }

            /// <summary>
            /// Псевдоним данной таблицы
            /// </summary>
            public override string Alias
            {
                get { return tableAlias; }
                set
                {
                    tableAlias = value;
                    base.Alias = value;
                }
            }

            public override string Name
            {
                get { return tableName; }
                set
                {
                    tableName = value;
                    base.Name = value;
                }
            }

            /// <summary>
            /// Поля таблицы - здесь находятся определения псевдонимов определенных полей
            /// </summary>
            public List<AliasField> Fields { get; set; }
        }

        #endregion tables abstractions

        #region objects

        /// <summary>
        /// Класс, кидаемый в сборку
        /// </summary>
        public class FullFieldAliasInfo
        {
            /// <summary>
            /// All four properties default to empty strings rather than null.
            /// </summary>
            public string FieldAlias { get; set; } = "";
            public string FieldName { get; set; } = "";
            public string StorageName { get; set; } = "";
            public string TableName { get; set; } = "";
        }

        #endregion objects
    }
}
