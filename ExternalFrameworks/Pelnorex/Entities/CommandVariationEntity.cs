/*
 * A named value that raises Changed on every Name or Value assignment, even when the new value
 * equals the old one; ToString shows the name.
 */
using System;
namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Entities
{
    public class CommandVariationEntity
    {
        private string _name;
        private string _value;
 
        public event EventHandler Changed;

        public string Name
        {
            get { return _name; }
            set { _name = value; OnChanged(); }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; OnChanged(); }
        }

        public CommandVariationEntity()
        {
        }

        private void OnChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns null when Name was never assigned.
        /// </summary>
        public override string ToString(){
 
            return _name;
        }
    }
}
