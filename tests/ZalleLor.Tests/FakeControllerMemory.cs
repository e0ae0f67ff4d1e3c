/*
 * Stands in for controller memory in tests: a byte array filled on construction, plus variables
 * registered with Add, served through the IControllerDataAccessor calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProcDCP;
using WinController.Extension;

namespace ZalleLor.Tests
{
    /// <summary>
    /// Controller memory as the runtime would hand it in: variables over a byte array whose bytes
    /// count up.
    /// </summary>
    public class FakeControllerMemory : IControllerDataAccessor
    {
        private readonly byte[] memory;
        private readonly List<Variable> variables = new List<Variable>();

        public FakeControllerMemory(int size)
        {
            // Byte i holds i * 7 truncated to a byte, so byte 40 holds 280 - 256 = 24.
            memory = Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray();
        }

        public void Add(string name, uint address, int size, uint flags)
        {
            variables.Add(new Variable { Name = name, Address = address, Size = size, VFlags = flags });
        }

        public List<Variable> GetVariableInfo(string name)
        {
            // The pattern {.*} returns every variable; any other name needs an exact match.
            return name == "{.*}" ? variables.ToList() : variables.Where(v => v.Name == name).ToList();
        }

        public byte[] GetData(uint address, uint size)
        {
            // Reads past the end return fewer bytes or none, without an exception.
            return memory.Skip((int)address).Take((int)size).ToArray();
        }
    }
}
