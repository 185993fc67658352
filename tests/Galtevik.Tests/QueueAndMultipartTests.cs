/*
 * Exercises two data helpers. The priority queue must hand its entries out greatest priority
 * first. The multipart form body's written bytes and reported length are compared with a
 * hand-built expected text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

public class QueueAndMultipartTests
{
    [Fact]
    public void PriorityQueueDequeuesGreatestFirstAcrossGrowth()
    {
        var queue = new PriorityQueue<string, int>(Comparer<int>.Default);
        // Because 17 and 40 share no factor, i * 17 % 40 for i from 0 to 39 visits every value
        // from 0 to 39 exactly once, out of order: 0, 17, 34, 11, 28 and so on.
        int[] priorities = Enumerable.Range(0, 40).Select(i => i * 17 % 40).ToArray();
        foreach (int p in priorities)
            queue.Enqueue("v" + p, p);
        Assert.Equal(39, queue.Peek().GetSecond());
        var order = new List<string>();
        while (queue.Count() > 0)
            order.Add(queue.Dequeue().GetFirst());
        Assert.Equal(priorities.OrderByDescending(p => p).Select(p => "v" + p), order);
        // Dequeue on an emptied queue must throw rather than return a default pair.
        Assert.Throws<InvalidOperationException>(() => queue.Dequeue());
    }

    [Fact]
    public void MultipartBodyWritesPartsAndLength()
    {
        var fields = new Dictionary<string, object> {
            { "t", "hi" }, { "skip", null },
            { "f", new FileContent { FileName = "a.png", Data = new byte[] { 1, 2, 3 } } } };
        var body = new MultipartBody(fields, "B");
        var output = new MemoryStream();
        body.CopyTo(output);
        // The null field is expected to leave no part at all, and the byte-array part carries a
        // generic content type and its length of 3.
        string expected = "--B\r\nContent-Disposition: form-data; name=\"t\"\r\n\r\nhi\r\n"
            + "--B\r\nContent-Disposition: file; name=\"f\"; filename=\"a.png\"\r\nContent-Type: content/unknown\r\n"
            + "Content-Length: 3\r\n\r\n\u0001\u0002\u0003\r\n--B--\r\n";
        Assert.Equal(Encoding.UTF8.GetBytes(expected), output.ToArray());
        // GetLength must equal the number of bytes that CopyTo actually wrote.
        Assert.Equal(output.Length, body.GetLength());
        // A field value that is neither text, null nor FileContent, such as an int, is refused
        // when the body is constructed.
        Assert.ThrowsAny<Exception>(() => new MultipartBody(new Dictionary<string, object> { { "n", 1 } }, "B"));
    }
}
