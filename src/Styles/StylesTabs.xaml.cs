/*
 * Code-behind for the Tabs resource dictionary; its constructor adds nothing.
 */
using System.Windows;

namespace elvoTor.Styles
{
    public partial class Tabs : ResourceDictionary
    {
        public Tabs()
        {
        }
    }
}
