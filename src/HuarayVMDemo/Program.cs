using System;
using System.Windows.Forms;
using HuarayVMDemo.Forms;

namespace HuarayVMDemo
{
    internal static class Program
    {
        /// <summary>
        /// Starts the Windows Forms message loop with MainForm on a single-threaded apartment
        /// thread.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
