/*
 * Both methods have empty bodies, so saving or loading a case has no effect.
 */
using System;
using DynamicProperty;

namespace DalreMex.Modifications
{
    class CaseIO
    {
        public void Save(int caseId, SmartProperty propertied)
        {
        }

        public void Load(int caseId, Guid guid)
        {
        }
    }
}
