/*
 * Holds the chosen operation string and the list of offered operations. The start value is stored
 * as given, and only Operation is exposed for reading.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WorldBuilder.Nodes.Utils
{
    public class NodeOperationDropdown
    {
        private string m_Operation;

        private List<string> m_OperationList;
        public string Operation { get { return m_Operation; } }

        public NodeOperationDropdown(string operationStartValue, string leftValueLabel, string rightValueLabel,
            List<string> operationList)
        {
            m_Operation = operationStartValue;
            m_OperationList = operationList;
        }
    }
}
