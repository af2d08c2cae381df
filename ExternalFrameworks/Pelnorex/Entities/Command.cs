/*
 * Pairs a command's documentation entry with a JSON template. The template is built once, in the
 * constructor, by passing the entry's Example to CommandController.CreateJsonFromCommand, and
 * later reads of Template return that stored string.
 */
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Controllers;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Entities
{
    public class Command
    {
        private string _commandTemplate;
        private string _name;

        public CommandDocumentationEntity CommandDescription { get; private set; }
        public string Name { get { return _name; } }
        public string Template { get { return _commandTemplate; } }

        /// <summary>
        /// Neither argument is checked, so a null description or controller throws
        /// NullReferenceException here and no Command is created.
        /// </summary>
        public Command(CommandDocumentationEntity commandDescription, CommandController commandController)
        {
            _name = commandDescription.Name;

            _commandTemplate = commandController.CreateJsonFromCommand(commandDescription.Example);

            CommandDescription = commandDescription;
        }

        public override string ToString()
        {
            return _name;
        }

        private void UpdateUI()
        {
        }
    }
}
