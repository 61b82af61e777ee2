// TEMPORARY (TESTFIX helper): random test order; removed after the order runs.
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: TestCollectionOrderer("ZzShuffleTemp", "Game.Tests")]
[assembly: TestCaseOrderer("ZzShuffleTemp", "Game.Tests")]

public class ZzShuffleTemp : ITestCollectionOrderer, ITestCaseOrderer
{
	static readonly Random s_rnd = new Random(int.Parse(Environment.GetEnvironmentVariable("SHUFFLE_SEED") ?? "1"));
	public ZzShuffleTemp() { }
	public ZzShuffleTemp(IMessageSink sink) { }
	public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> c)
	{
		var list = c.OrderBy(x => s_rnd.Next()).ToList();
		System.IO.File.AppendAllText("/tmp/testfix/order-" + Environment.GetEnvironmentVariable("SHUFFLE_SEED") + ".txt", string.Join("\n", list.Select(x => x.DisplayName)) + "\n");
		return list;
	}
	public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> t) where TTestCase : ITestCase => t.OrderBy(x => s_rnd.Next()).ToList();
}
