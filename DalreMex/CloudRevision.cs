/*
 * Saved revision record: who saved it and when, a list of cloud item revisions with a separate
 * compressed-revisions string, and the setup name and case type.
 */
using DalreMex.Modeling;
using System;
using System.Collections.Generic;

namespace DalreMex
{
    public class CloudRevision
    {

        public string UserName { get; set; }

        public DateTime SavedDate { get; set; }

        public List<CloudItemRevision> CloudItemRevisions { get; set; }

        public string CloudItemRevisionsCompressed { get; set; }

        public string SetupName { get; set; }

        public string CaseType { get; set; }
    }
}
