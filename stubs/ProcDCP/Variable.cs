// Stand-in for the maker's ProcDCP, which cannot be had: the description of one PAL1131 variable
// in the controller's memory.
namespace ProcDCP
{
    public class Variable
    {
        public string Name { get; set; }
        public uint Address { get; set; }
        public int Size { get; set; }
        /// <summary>
        /// Bit 0 set marks a retain variable.
        /// </summary>
        public uint VFlags { get; set; }
    }
}
