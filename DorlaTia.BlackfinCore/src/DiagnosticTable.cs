/*
 * Keeps diagnostic entries, each with a ten-byte data buffer, a size, a ready flag and an id, in
 * an observable list. GetEntry scans the list in insertion order and returns the first entry with
 * that id, or null if none matches.
 */
using System.Collections.ObjectModel;

namespace DorlaTia.BlackfinCore
{
    internal class DiagnosticTableEntry
    {
        public int m_size;
        public bool m_ready;
        public int m_id;
        public byte[] m_data = new byte[10];
    }

    internal class DiagnosticTable
    {
        ObservableCollection<DiagnosticTableEntry> m_entries = new ObservableCollection<DiagnosticTableEntry>();

        public void AddDiagnosticTableEntry(DiagnosticTableEntry entry)
        {
            m_entries.Add(entry);
        }

        public DiagnosticTableEntry GetEntry(int id)
        {
            foreach (DiagnosticTableEntry entry in m_entries)
            {
                if (entry.m_id == id) { return entry; }
            }
            return null;
        }

    }
}
