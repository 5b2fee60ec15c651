// Stand-in for Steamworks: the local user and an in-memory store of the lobbies made here.
// The Steam client can't run here, so lobbies are made at once instead of through callbacks.
using System.Collections.Generic;

namespace Steamworks
{
    public readonly record struct CSteamID(ulong m_SteamID);

    public enum ELobbyType
    {
        k_ELobbyTypePrivate = 0,
        k_ELobbyTypeFriendsOnly = 1,
        k_ELobbyTypePublic = 2,
        k_ELobbyTypeInvisible = 3
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => new CSteamID(76561190000000001UL);
    }

    public static class SteamMatchmaking
    {
        private sealed class Lobby
        {
            public CSteamID Owner;
            public ELobbyType Type;
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
        }

        private static readonly Dictionary<CSteamID, Lobby> Lobbies = new Dictionary<CSteamID, Lobby>();
        private static ulong _lastLobbyId = 109775240000000000UL;

        // Makes a lobby owned by the local user and returns its id.
        public static CSteamID CreateLobby(ELobbyType eLobbyType)
        {
            CSteamID id = new CSteamID(++_lastLobbyId);
            Lobbies[id] = new Lobby { Owner = SteamUser.GetSteamID(), Type = eLobbyType };
            return id;
        }

        // The local user is the only member, so leaving ends the lobby.
        public static void LeaveLobby(CSteamID steamIDLobby) => Lobbies.Remove(steamIDLobby);

        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby) =>
            Lobbies.TryGetValue(steamIDLobby, out Lobby lobby) ? lobby.Owner : default;

        // Hands the lobby on; only its owner may.
        public static bool SetLobbyOwner(CSteamID steamIDLobby, CSteamID steamIDNewOwner)
        {
            if (!IsOwnedHere(steamIDLobby, out Lobby lobby)) return false;
            lobby.Owner = steamIDNewOwner;
            return true;
        }

        public static bool SetLobbyType(CSteamID steamIDLobby, ELobbyType eLobbyType)
        {
            if (!IsOwnedHere(steamIDLobby, out Lobby lobby)) return false;
            lobby.Type = eLobbyType;
            return true;
        }

        // Steam answers no lobby's type; the stand-in tells it so that a run can show it.
        public static ELobbyType GetLobbyType(CSteamID steamIDLobby) => Lobbies[steamIDLobby].Type;

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) =>
            Lobbies.TryGetValue(steamIDLobby, out Lobby lobby) && lobby.Data.TryGetValue(pchKey, out string value) ? value : "";

        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            if (!IsOwnedHere(steamIDLobby, out Lobby lobby)) return false;
            lobby.Data[pchKey] = pchValue;
            return true;
        }

        private static bool IsOwnedHere(CSteamID steamIDLobby, out Lobby lobby) =>
            Lobbies.TryGetValue(steamIDLobby, out lobby) && lobby.Owner == SteamUser.GetSteamID();
    }
}
