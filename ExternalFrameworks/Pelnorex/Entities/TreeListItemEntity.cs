/*
 * Named tree node whose Items list accepts objects of any type, so child nodes and leaves can be
 * mixed; the name is used only by ToString.
 */
using System.Collections.Generic;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Entities
{
    public class TreeListItemEntity
    {
        private string _name;
        private List<object> _items = new List<object>();

        public List<object> Items
        {
            get { return _items; }
        }

        public TreeListItemEntity(string name)
        {
            _name = name;
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
