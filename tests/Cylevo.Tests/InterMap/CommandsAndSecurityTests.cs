/*
 * Checks the undo cycle of a renderer properties command and the permission check that edit
 * commands run when project security is on. CreateSecuredThematicLayer builds a project with one
 * account, one group and permissions on the map, thematic map and layer, reaching non-public
 * members through reflection. SetMinScale then runs an edit command and returns the error it
 * raised instead of throwing it, so a refusal can be asserted.
 */
using System;
using System.Drawing;
using System.Reflection;
using Cylevo.InterMap;
using Cylevo.InterMap.Commands;
using Cylevo.InterMap.Security;
using Xunit;

namespace Cylevo.Tests.InterMap
{
    public class CommandsAndSecurityTests
    {
        /// <summary>
        /// Команда с доступом к отмене: приложение отменяет команды из своего стека так же,
        /// через защищённый Cancel.
        /// </summary>
        private class UndoableFillCommand : SetRenderer_FillPropertiesCommand
        {
            /// <summary>
            /// Cancel is protected, so a subclass is needed to call it from the test.
            /// </summary>
            public void Undo() => Cancel();
        }

        [Fact]
        public void RendererCommandIsExecutedUndoneAndRedone()
        {
            var renderer = new Renderer_Fill { BrushColor = Color.Red, Name = "Заливка" };
            var command = new UndoableFillCommand { Renderer = renderer };
            command.NewBrushColor = Color.Blue;
            command.NewName = "Синяя заливка";
            // Rethrowing from the Error event turns any command failure into a test failure.
            command.Error += (sender, e) => throw e.Exception;

            command.Execute();
            Assert.Equal(Color.Blue, renderer.BrushColor);
            Assert.Equal("Синяя заливка", renderer.Name);

            // Undo restores both properties to the values they had before Execute.
            command.Undo();
            Assert.Equal(Color.Red, renderer.BrushColor);
            Assert.Equal("Заливка", renderer.Name);

            // A second Execute after Undo applies the same new values again.
            command.Execute();
            Assert.Equal(Color.Blue, renderer.BrushColor);
            Assert.Equal("Синяя заливка", renderer.Name);
        }

        /// <summary>
        /// Проект с включённой безопасностью: текущая учётная запись входит в группу, которой на
        /// тематическую карту и слой выдано разрешение <paramref name="granted"/>. Включение
        /// безопасности и членство в группе задаёт приложение администратора (внутренние члены).
        /// </summary>
        private static ThematicLayer CreateSecuredThematicLayer(ActionType granted)
        {
            var project = new Project();
            var map = new Map();
            project.Maps.Add(map);
            var thematicMap = new ThematicMap();
            map.ThematicMaps.Add(thematicMap);
            var thematicLayer = new ThematicLayer();
            thematicMap.ThematicLayers.Add(thematicLayer);

            var group = new Group { Name = "Операторы" };
            project.Groups.Add(group);
            var account = new Account { Name = "operator" };
            project.Accounts.Add(account);
            // AddToGroup is a non-public instance method, so it is invoked through reflection;
            // afterwards the account belongs to the group the permissions name.
            typeof(Account).GetMethod("AddToGroup", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(account, new object[] { group });

            // The same permission level is granted on every level from the map down to the
            // thematic layer.
            foreach (ProtectedObject protectedObject in new ProtectedObject[] { map, thematicMap, thematicLayer })
            {
                var permission = new Permission();
                // Each permission gets its properties from one command and is then attached to its
                // object by a second; both rethrow errors.
                var setCommand = new SetPermissionPropertiesCommand { Permission = permission, NewActionType = granted, NewGroup = group, NewProtectedObject = protectedObject };
                setCommand.Error += (sender, e) => throw e.Exception;
                setCommand.Execute();
                var addCommand = new AddPermissionCommand { Permission = permission, ProtectedObject = protectedObject };
                addCommand.Error += (sender, e) => throw e.Exception;
                addCommand.Execute();
            }

            // Security is switched on only after the account is current and all permissions are in
            // place; SecurityEnabled is set through reflection.
            project.SetCurrentAccount(account);
            typeof(Project).GetProperty("SecurityEnabled").SetValue(project, true);
            return thematicLayer;
        }

        private static Exception SetMinScale(ThematicLayer thematicLayer)
        {
            Exception error = null;
            var command = new SetThematicLayerPropertiesCommand { ThematicLayer = thematicLayer };
            // A new Scale instance, so a successful edit shows up as a changed reference.
            command.NewMinScale = new Scale();
            // The handler stores the exception instead of throwing, so a refused edit returns it
            // and a successful one returns null.
            command.Error += (sender, e) => error = e.Exception;
            command.Execute();
            return error;
        }

        [Fact]
        public void AccountWithoutEditPermissionIsRefusedAnEdit()
        {
            // Разрешение на чтение: изменение отклоняется, свойство остаётся прежним.
            ThematicLayer readOnly = CreateSecuredThematicLayer(ActionType.Read);
            Scale minScale = readOnly.MinScale;
            // An account holding only read permission is expected to be refused with
            // AccessException.
            Assert.IsType<AccessException>(SetMinScale(readOnly));
            // Same reference: the refused command left the property untouched.
            Assert.Same(minScale, readOnly.MinScale);

            // Разрешение на редактирование включает чтение: изменение проходит.
            ThematicLayer editable = CreateSecuredThematicLayer(ActionType.Edit);
            Assert.Null(SetMinScale(editable));
            Assert.NotSame(minScale, editable.MinScale);
        }
    }
}
