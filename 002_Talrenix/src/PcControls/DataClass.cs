/*
 * Plain data holder pairing log and class identifiers with a class name and a display colour.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;

namespace Talrenix.PcControls
{
	public class DataClass
	{
		public int LogId{set;get;}
		public int ClassID{set;get;}
		public string ClassName{set;get;}
		public Color ClassColour{set;get;}
		
	}
}
