/*
 * Writes an import's log as UTF-8 text. The constructor opens the file, appending or starting
 * afresh, and writes a start heading with the local time; AddAction and AddResult then add lines;
 * Close writes the finish line and releases the file. With an empty or null file name the writer
 * stays null, and every method returns without writing.
 */
using System;
using System.IO;
using System.Text;

namespace ImportExchangeOrganization
{
    /// <summary>
    /// The plain text log of an import: a heading, then each action with its parameters and the
    /// result it gave. An empty file name keeps no log.
    /// </summary>
    class TextLogger
    {
        private StreamWriter m_Writer;

        public TextLogger(string szFileName, string szName, bool bAppend)
        {
            if (string.IsNullOrEmpty(szFileName))
            {
                return;
            }
            m_Writer = new StreamWriter(szFileName, bAppend, Encoding.UTF8);
            m_Writer.WriteLine("==== " + szName + " started " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        public void AddAction(string szAction, string[] szNames, string[] szValues)
        {
            if (m_Writer == null)
            {
                return;
            }
            StringBuilder line = new StringBuilder(szAction);
            for (int i = 0; i < szNames.Length; i++)
            {
                // A name with no value at its index is written with empty quotes: names {"a","b"}
                // and values {"x"} give "Act -a 'x' -b ''". Values past the last name are not
                // written.
                line.Append(" -").Append(szNames[i]).Append(" '").Append(i < szValues.Length ? szValues[i] : "").Append("'");
            }
            m_Writer.WriteLine(line.ToString());
        }

        public void AddResult(string szResult)
        {
            if (m_Writer != null)
            {
                m_Writer.WriteLine("    Result: " + szResult);
            }
        }

        public void Close()
        {
            if (m_Writer != null)
            {
                m_Writer.WriteLine("==== finished " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                m_Writer.Close();
                // Clearing the writer turns a second Close, and any later AddAction or AddResult,
                // into a call that does nothing.
                m_Writer = null;
            }
        }
    }
}
