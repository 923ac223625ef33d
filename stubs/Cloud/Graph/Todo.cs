// Stand-in for Microsoft Graph's To Do requests (me/todo/lists, .../tasks with $filter). The account's
// lists are kept in DataDirectory/cloud/todo/lists.json, written as the service returns them:
// [{"id":..., "displayName":..., "tasks":[{"id":..., "title":..., "status":..., "completedDateTime":
// {"dateTime":"2024-05-01T10:00:00.0000000", "timeZone":"UTC"}}]}]. No file means no lists.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Cloud;

namespace Microsoft.Graph
{
    public class TodoTaskList
    {
        public string Id { get; set; }
    }

    public class TodoTask
    {
        public string Id { get; set; }

        public string Title { get; set; }
    }

    /// <summary>
    /// These page interfaces add nothing to IList, and every stored list or matching task lands on
    /// a single page, unlike the Graph SDK, whose collection pages also carry a NextPageRequest for
    /// fetching further pages.
    /// </summary>
    public interface ITodoListsCollectionPage : IList<TodoTaskList>
    {
    }

    public interface ITodoTaskListTasksCollectionPage : IList<TodoTask>
    {
    }

    internal class TodoListsCollectionPage : List<TodoTaskList>, ITodoListsCollectionPage
    {
    }

    internal class TodoTaskListTasksCollectionPage : List<TodoTask>, ITodoTaskListTasksCollectionPage
    {
    }

    public class TodoRequestBuilder
    {
        private readonly GraphServiceClient client;

        internal TodoRequestBuilder(GraphServiceClient client)
        {
            this.client = client;
        }

        public TodoListsCollectionRequestBuilder Lists => new TodoListsCollectionRequestBuilder(client);
    }

    public class TodoListsCollectionRequestBuilder
    {
        private readonly GraphServiceClient client;

        internal TodoListsCollectionRequestBuilder(GraphServiceClient client)
        {
            this.client = client;
        }

        public TodoTaskListRequestBuilder this[string id] => new TodoTaskListRequestBuilder(client, id);

        public TodoListsCollectionRequest Request() => new TodoListsCollectionRequest(client);
    }

    public class TodoListsCollectionRequest
    {
        private readonly GraphServiceClient client;

        internal TodoListsCollectionRequest(GraphServiceClient client)
        {
            this.client = client;
        }

        public Task<ITodoListsCollectionPage> GetAsync()
        {
            return client.SendAsync<ITodoListsCollectionPage>(HttpMethod.Get, "me/todo/lists", () =>
            {
                var page = new TodoListsCollectionPage();
                page.AddRange(TodoStore.Lists().Select(l => new TodoTaskList { Id = TodoStore.Text(l, "id") }));
                return page;
            });
        }
    }

    public class TodoTaskListRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string id;

        internal TodoTaskListRequestBuilder(GraphServiceClient client, string id)
        {
            this.client = client;
            this.id = id;
        }

        public TodoTaskListTasksCollectionRequestBuilder Tasks => new TodoTaskListTasksCollectionRequestBuilder(client, id);
    }

    public class TodoTaskListTasksCollectionRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string listId;

        internal TodoTaskListTasksCollectionRequestBuilder(GraphServiceClient client, string listId)
        {
            this.client = client;
            this.listId = listId;
        }

        public TodoTaskListTasksCollectionRequest Request() => new TodoTaskListTasksCollectionRequest(client, listId);
    }

    public class TodoTaskListTasksCollectionRequest
    {
        private readonly GraphServiceClient client;
        private readonly string listId;
        private string filter;

        internal TodoTaskListTasksCollectionRequest(GraphServiceClient client, string listId)
        {
            this.client = client;
            this.listId = listId;
        }

        /// <summary>An OData $filter: comparisons (eq, ne, gt, ge, lt, le) of a property path with a literal, joined by "and".</summary>
        public TodoTaskListTasksCollectionRequest Filter(string value)
        {
            filter = value;
            return this;
        }

        public Task<ITodoTaskListTasksCollectionPage> GetAsync()
        {
            var url = "me/todo/lists/" + Uri.EscapeDataString(listId ?? string.Empty) + "/tasks" + (filter == null ? string.Empty : "?$filter=" + Uri.EscapeDataString(filter));
            return client.SendAsync<ITodoTaskListTasksCollectionPage>(HttpMethod.Get, url, () =>
            {
                var list = TodoStore.Lists().FirstOrDefault(l => TodoStore.Text(l, "id") == listId);
                if (list.ValueKind != JsonValueKind.Object)
                {
                    throw new ServiceException("itemNotFound", "The requested list was not found.", HttpStatusCode.NotFound);
                }
                var conditions = TodoFilter.Parse(filter);
                var page = new TodoTaskListTasksCollectionPage();
                if (list.TryGetProperty("tasks", out var tasks) && tasks.ValueKind == JsonValueKind.Array)
                {
                    page.AddRange(tasks.EnumerateArray()
                        .Where(t => conditions.All(c => c.Matches(t)))
                        .Select(t => new TodoTask { Id = TodoStore.Text(t, "id"), Title = TodoStore.Text(t, "title") }));
                }
                return page;
            });
        }
    }
}

namespace Cloud
{
    internal static class TodoStore
    {
        public static List<JsonElement> Lists()
        {
            var file = Path.Combine(CloudFolder.Root("todo"), "lists.json");
            if (!File.Exists(file))
            {
                return new List<JsonElement>();
            }
            using (var document = JsonDocument.Parse(File.ReadAllText(file)))
            {
                return document.RootElement.EnumerateArray().Select(e => e.Clone()).ToList();
            }
        }

        /// <summary>A property read as the service names it, without regard to case.</summary>
        public static bool TryGet(JsonElement element, string name, out JsonElement value)
        {
            if (element.ValueKind == JsonValueKind.Object)
            {
                foreach (var property in element.EnumerateObject())
                {
                    if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        value = property.Value;
                        return true;
                    }
                }
            }
            value = default;
            return false;
        }

        public static string Text(JsonElement element, string name)
        {
            return TryGet(element, name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        }
    }

    /// <summary>One comparison of an OData $filter, e.g. completedDateTime/dateTime ge '2024-05-01T00:00:00Z'.</summary>
    internal class TodoFilter
    {
        private static readonly string[] Operators = { "eq", "ne", "gt", "ge", "lt", "le" };
        private string[] path;
        private string op;
        private JsonElement literal;

        public static List<TodoFilter> Parse(string filter)
        {
            var result = new List<TodoFilter>();
            if (string.IsNullOrWhiteSpace(filter))
            {
                return result;
            }
            var tokens = Tokenize(filter);
            for (var i = 0; i < tokens.Count; i += 4)
            {
                if (i + 2 >= tokens.Count || !Operators.Contains(tokens[i + 1].ToLowerInvariant())
                    || (i + 3 < tokens.Count && !string.Equals(tokens[i + 3], "and", StringComparison.OrdinalIgnoreCase)))
                {
                    throw new Microsoft.Graph.ServiceException("invalidRequest", "Invalid filter clause: " + filter, HttpStatusCode.BadRequest);
                }
                result.Add(new TodoFilter
                {
                    path = tokens[i].Split('/'),
                    op = tokens[i + 1].ToLowerInvariant(),
                    literal = Literal(tokens[i + 2]),
                });
            }
            return result;
        }

        public bool Matches(JsonElement task)
        {
            var value = task;
            foreach (var name in path)
            {
                if (!TodoStore.TryGet(value, name, out value))
                {
                    value = default;
                    break;
                }
            }
            var missing = value.ValueKind == JsonValueKind.Undefined || value.ValueKind == JsonValueKind.Null;
            if (literal.ValueKind == JsonValueKind.Null || missing)
            {
                var bothNull = missing && literal.ValueKind == JsonValueKind.Null;
                return op == "eq" ? bothNull : op == "ne" && !bothNull;
            }
            var order = Compare(value, literal);
            if (order == null)
            {
                return op == "ne";
            }
            switch (op)
            {
                case "eq": return order == 0;
                case "ne": return order != 0;
                case "gt": return order > 0;
                case "ge": return order >= 0;
                case "lt": return order < 0;
                default: return order <= 0;
            }
        }

        /// <summary>Dates compare as instants (a time without an offset is UTC, as the service writes it), numbers as numbers, the rest as text.</summary>
        private static int? Compare(JsonElement value, JsonElement literal)
        {
            if (value.ValueKind == JsonValueKind.String && literal.ValueKind == JsonValueKind.String)
            {
                var styles = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
                if (DateTimeOffset.TryParse(value.GetString(), CultureInfo.InvariantCulture, styles, out var a)
                    && DateTimeOffset.TryParse(literal.GetString(), CultureInfo.InvariantCulture, styles, out var b))
                {
                    return a.CompareTo(b);
                }
                return string.CompareOrdinal(value.GetString(), literal.GetString());
            }
            if (value.ValueKind == JsonValueKind.Number && literal.ValueKind == JsonValueKind.Number)
            {
                return value.GetDouble().CompareTo(literal.GetDouble());
            }
            if ((value.ValueKind == JsonValueKind.True || value.ValueKind == JsonValueKind.False) && value.ValueKind == literal.ValueKind)
            {
                return 0;
            }
            return null;
        }

        private static JsonElement Literal(string token)
        {
            var json = token.StartsWith("'")
                ? JsonSerializer.Serialize(token.Substring(1, token.Length - 2).Replace("''", "'"))
                : token.ToLowerInvariant();
            try
            {
                using (var document = JsonDocument.Parse(json))
                {
                    return document.RootElement.Clone();
                }
            }
            catch (JsonException)
            {
                throw new Microsoft.Graph.ServiceException("invalidRequest", "Invalid filter literal: " + token, HttpStatusCode.BadRequest);
            }
        }

        /// <summary>Splits on spaces, keeping a quoted literal ('' inside is a quote) as one token.</summary>
        private static List<string> Tokenize(string filter)
        {
            var tokens = new List<string>();
            var current = new StringBuilder();
            var quoted = false;
            for (var i = 0; i < filter.Length; i++)
            {
                var c = filter[i];
                if (quoted)
                {
                    current.Append(c);
                    if (c == '\'')
                    {
                        if (i + 1 < filter.Length && filter[i + 1] == '\'')
                        {
                            current.Append(filter[++i]);
                        }
                        else
                        {
                            quoted = false;
                        }
                    }
                }
                else if (char.IsWhiteSpace(c))
                {
                    if (current.Length > 0)
                    {
                        tokens.Add(current.ToString());
                        current.Clear();
                    }
                }
                else
                {
                    quoted = c == '\'';
                    current.Append(c);
                }
            }
            if (quoted)
            {
                throw new Microsoft.Graph.ServiceException("invalidRequest", "Unterminated literal in filter: " + filter, HttpStatusCode.BadRequest);
            }
            if (current.Length > 0)
            {
                tokens.Add(current.ToString());
            }
            return tokens;
        }
    }
}
