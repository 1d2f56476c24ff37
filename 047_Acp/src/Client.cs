/*
 * Immutable data records that System.Text.Json maps to and from JSON objects, each property giving
 * its wire name through JsonPropertyName. Every property writes once through an init accessor into
 * a private readonly field, so an instance cannot change after its initializer runs. Properties
 * marked required must be assigned in each object initializer or the compiler rejects it. Meta is
 * the one optional field every record shares, holding unparsed JSON under the "_meta" key.
 */
namespace Acp;

public sealed record McpServerHttp
{
	/// <summary>
	/// Null means no metadata; under the serializer's default options a null value is still written
	/// as "_meta": null rather than left out.
	/// </summary>
	private readonly global::System.Nullable<global::System.Text.Json.JsonElement> _meta;
	/// <summary>
	/// Record equality compares this array by reference, so two instances holding equal but
	/// separate header arrays are not equal.
	/// </summary>
	private readonly global::Acp.HttpHeader[] _headers;
	private readonly string _name;
	private readonly string _url;

	[global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
	public global::System.Nullable<global::System.Text.Json.JsonElement> Meta
	{
		get => _meta;
		// A with-expression copies fields shallowly, so a copy shares this array instance with its
		// source.
		init => _meta = value;
	}

	[global::System.Text.Json.Serialization.JsonPropertyName("headers")]
	public required global::Acp.HttpHeader[] Headers
	{
		get => _headers;
		init => _headers = value;
	}

	[global::System.Text.Json.Serialization.JsonPropertyName("name")]
	public required string Name
	{
		get => _name;
		init => _name = value;
	}

	[global::System.Text.Json.Serialization.JsonPropertyName("url")]
	public required string Url
	{
		get => _url;
		init => _url = value;
	}
}
/// <summary>
/// Has the same fields and wire names as McpServerHttp, so the JSON alone does not tell the two
/// apart; which type the value has carries that difference.
/// </summary>
public sealed record McpServerSse
{
	private readonly global::System.Nullable<global::System.Text.Json.JsonElement> _meta;
	private readonly global::Acp.HttpHeader[] _headers;
	private readonly string _name;
	private readonly string _url;

	[global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
	public global::System.Nullable<global::System.Text.Json.JsonElement> Meta
	{
		get => _meta;
		init => _meta = value;
	}

	[global::System.Text.Json.Serialization.JsonPropertyName("headers")]
	public required global::Acp.HttpHeader[] Headers
	{
		get => _headers;
		init => _headers = value;
	}

	[global::System.Text.Json.Serialization.JsonPropertyName("name")]
	public required string Name
	{
		get => _name;
		init => _name = value;
	}

	[global::System.Text.Json.Serialization.JsonPropertyName("url")]
	public required string Url
	{
		get => _url;
		init => _url = value;
	}
}
public sealed record McpServerStdio
{
	private readonly global::System.Nullable<global::System.Text.Json.JsonElement> _meta;
	/// <summary>
	/// Required only forces assignment, so a caller with no arguments passes an empty array rather
	/// than omitting the property.
	/// </summary>
	private readonly string[] _args;
	private readonly string _command;
	/// <summary>
	/// Same reference-equality rule as the header arrays: equal variable lists in separate arrays
	/// make two instances unequal.
	/// </summary>
	private readonly global::Acp.EnvVariable[] _env;
	private readonly string _name;

	[global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
	public global::System.Nullable<global::System.Text.Json.JsonElement> Meta
	{
		get => _meta;
		init => _meta = value;
	}

	[global::System.Text.Json.Serialization.JsonPropertyName("args")]
	public required string[] Args
	{
		get => _args;
		init => _args = value;
	}

	[global::System.Text.Json.Serialization.JsonPropertyName("command")]
	public required string Command
	{
		get => _command;
		init => _command = value;
	}

	[global::System.Text.Json.Serialization.JsonPropertyName("env")]
	public required global::Acp.EnvVariable[] Env
	{
		get => _env;
		init => _env = value;
	}

	[global::System.Text.Json.Serialization.JsonPropertyName("name")]
	public required string Name
	{
		get => _name;
		init => _name = value;
	}
}
public sealed record NewSessionRequest
{
	private readonly global::System.Nullable<global::System.Text.Json.JsonElement> _meta;
	private readonly string _cwd;
	/// <summary>
	/// Required even when there are no servers; an empty array satisfies it and serializes as [].
	/// </summary>
	private readonly global::Acp.McpServer[] _mcpServers;

	[global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
	public global::System.Nullable<global::System.Text.Json.JsonElement> Meta
	{
		get => _meta;
		init => _meta = value;
	}

	[global::System.Text.Json.Serialization.JsonPropertyName("cwd")]
	public required string Cwd
	{
		get => _cwd;
		init => _cwd = value;
	}

	[global::System.Text.Json.Serialization.JsonPropertyName("mcpServers")]
	public required global::Acp.McpServer[] McpServers
	{
		get => _mcpServers;
		init => _mcpServers = value;
	}
}
public sealed record NewSessionResponse
{
	private readonly global::System.Nullable<global::System.Text.Json.JsonElement> _meta;
	/// <summary>
	/// Not required, so it keeps its type's default when neither an initializer nor the JSON sets
	/// it.
	/// </summary>
	private readonly global::Acp.SessionModeState _modes;
	/// <summary>
	/// The only required member of the response, so a SessionId must be set on every instance.
	/// </summary>
	private readonly string _sessionId;

	[global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
	public global::System.Nullable<global::System.Text.Json.JsonElement> Meta
	{
		get => _meta;
		init => _meta = value;
	}

	[global::System.Text.Json.Serialization.JsonPropertyName("modes")]
	public global::Acp.SessionModeState Modes
	{
		get => _modes;
		init => _modes = value;
	}

	[global::System.Text.Json.Serialization.JsonPropertyName("sessionId")]
	public required string SessionId
	{
		get => _sessionId;
		init => _sessionId = value;
	}
}
public sealed record PermissionOption
{
	private readonly global::System.Nullable<global::System.Text.Json.JsonElement> _meta;
	/// <summary>
	/// Required here, which means every option must state a kind along with its name and optionId.
	/// </summary>
	private readonly global::Acp.PermissionOptionKind _kind;
	private readonly string _name;
	private readonly string _optionId;

	[global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
	public global::System.Nullable<global::System.Text.Json.JsonElement> Meta
	{
		get => _meta;
		init => _meta = value;
	}

	[global::System.Text.Json.Serialization.JsonPropertyName("kind")]
	public required global::Acp.PermissionOptionKind Kind
	{
		get => _kind;
		init => _kind = value;
	}

	[global::System.Text.Json.Serialization.JsonPropertyName("name")]
	public required string Name
	{
		get => _name;
		init => _name = value;
	}

	[global::System.Text.Json.Serialization.JsonPropertyName("optionId")]
	public required string OptionId
	{
		get => _optionId;
		init => _optionId = value;
	}
}
public sealed record Plan
{
	private readonly global::System.Nullable<global::System.Text.Json.JsonElement> _meta;
	/// <summary>
	/// Required, so even a plan with no entries must set an array, typically empty.
	/// </summary>
	private readonly global::Acp.PlanEntry[] _entries;

	[global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
	public global::System.Nullable<global::System.Text.Json.JsonElement> Meta
	{
		get => _meta;
		init => _meta = value;
	}

	[global::System.Text.Json.Serialization.JsonPropertyName("entries")]
	public required global::Acp.PlanEntry[] Entries
	{
		get => _entries;
		init => _entries = value;
	}
}
