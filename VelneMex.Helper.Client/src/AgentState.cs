/*
 * Declares the agent's four connection lifecycle states and a port abstraction that writes raw
 * bytes at a given baud rate.
 */
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Text.Json;
using System.Threading.Channels;
using VelneMex.Helper.Core;

namespace VelneMex.Helper.Client;

public enum AgentState { Connecting, Connected, Reconnecting, Ended }

public interface IPrinterPort { void Write(string port, int baud, byte[] data); }
