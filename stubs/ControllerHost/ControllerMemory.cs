// Stand-in for the controller runtime's memory behind WinController.Extension.IControllerDataAccessor:
// a byte array with a table of PAL1131 variables, read from a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using ProcDCP;
using WinController.Extension;

namespace ControllerHost
{
    public class ControllerMemory : IControllerDataAccessor
    {
        private readonly byte[] memory;
        private readonly List<Variable> variables;

        /// <summary>
        /// The file holds the memory size, the variables (name, address, size, flags; flag bit 0
        /// is retain) and, per variable, its initial bytes.
        /// </summary>
        public ControllerMemory(string path)
        {
            var file = JsonConvert.DeserializeObject<MemoryFile>(File.ReadAllText(path));
            memory = new byte[file.MemorySize];
            variables = new List<Variable>();
            foreach (var entry in file.Variables)
            {
                variables.Add(new Variable { Name = entry.Name, Address = entry.Address, Size = entry.Size, VFlags = entry.VFlags });
                entry.Data?.Take(entry.Size).ToArray().CopyTo(memory, entry.Address);
            }
        }

        /// <summary>
        /// The variables of that exact name; a name in braces, such as {.*}, is a regular
        /// expression over all names.
        /// </summary>
        public List<Variable> GetVariableInfo(string name)
        {
            if (name.StartsWith("{") && name.EndsWith("}"))
            {
                var pattern = new Regex("^(?:" + name.Substring(1, name.Length - 2) + ")$");
                return variables.Where(v => pattern.IsMatch(v.Name)).ToList();
            }
            return variables.Where(v => v.Name == name).ToList();
        }

        public byte[] GetData(uint address, uint size)
        {
            var data = new byte[size];
            Array.Copy(memory, address, data, 0, size);
            return data;
        }

        private class MemoryFile
        {
            public int MemorySize { get; set; }
            public List<MemoryVariable> Variables { get; set; } = new List<MemoryVariable>();
        }

        private class MemoryVariable
        {
            public string Name { get; set; }
            public uint Address { get; set; }
            public int Size { get; set; }
            public uint VFlags { get; set; }
            public List<byte> Data { get; set; }
        }
    }
}
