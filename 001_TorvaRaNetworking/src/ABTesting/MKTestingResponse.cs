/*
 * Plain data for an A/B test assignment: the response holds an AssignedTest, which pairs a test
 * group number with its ABTestDefinition.
 */
using System;

namespace TorvaRa.Networking.ABTesting
{
	public class MKTestingResponse
	{
		public AssignedTest assignedTest;
	}

	public class ABTestDefinition{
		public string name;
		public DateTime startDate;
		public DateTime endData;
		public string json;
	}

	public class AssignedTest{
		public int testGroup;
		public ABTestDefinition abTest;
	}
}
