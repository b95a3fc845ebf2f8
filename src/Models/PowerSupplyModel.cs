/*
 * Holds a settable DataTable property only; the constructor and Read have empty bodies, so nothing
 * here fills the table.
 */
using elvoTor.Constants;
using System.Data;

namespace elvoTor.Models
{
    public class PowerSupplyModel
    {
        private DataTable _MyDataTable;

        public DataTable MyDataTable
        {
            get { return _MyDataTable; }
            set { _MyDataTable = value; }
        }
        public PowerSupplyModel()
        {

        }
        public void Read()
        {
        }

    }
}
