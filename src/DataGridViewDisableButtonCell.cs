using System.Windows.Forms;

namespace MiviVio
{
    /// <summary>A button cell that can be switched off.</summary>
    public class DataGridViewDisableButtonCell : DataGridViewButtonCell
    {
        public DataGridViewDisableButtonCell()
        {
            Enabled = true;
        }

        public bool Enabled { get; set; }

        public override object Clone()
        {
            var cell = (DataGridViewDisableButtonCell)base.Clone();
            cell.Enabled = Enabled;
            return cell;
        }
    }
}
