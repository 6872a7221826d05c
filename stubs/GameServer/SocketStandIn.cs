// Stands in for the game's socket.io server: keeps connected clients, coop lobby rooms and battle rooms in process, and answers each event the client emits with the one it listens for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimpleJSON;

namespace GameServer
{
    public class SocketStandIn
    {
        // The server every SocketIOComponent connects to; a test may put a fresh one here.
        public static SocketStandIn Shared = new SocketStandIn();

        public class Client
        {
            public string User = "", Name = "", Level = "", Pet = "", Room; // Room: null (the lobby), "lobby:<id>" or "battle:<battle_log_id>"
            public bool Ready, Closed; // Closed: the server dropped the connection
            public JSONNode Team;
            // Events for the client, in order: name and JSON text.
            public readonly Queue<KeyValuePair<string, string>> Inbox = new Queue<KeyValuePair<string, string>>();
        }

        class Lobby { public string Id, Pass, Message = ""; public Client Owner; public JSONNode Battle; public bool Hidden, Near, Invite; }

        readonly List<Client> clients = new List<Client>();
        readonly Dictionary<string, Lobby> lobbies = new Dictionary<string, Lobby>();
        int lastId, battles; // coop battles have log ids 701, 702... and coop ids 801, 802...

        // The data folder: socket/join_battle.json holds what each join_battle answer adds (a guild boss's current waves).
        public string Data = "";

        // Every event received, in order: name and JSON text.
        public readonly List<KeyValuePair<string, string>> Received = new List<KeyValuePair<string, string>>();

        public IEnumerable<Client> Clients => clients;

        public Client Connect() { var c = new Client(); clients.Add(c); return c; }

        // Rooms other players hold from the start: [{"owner":{"u","n","lv"},"battle","room_id","hidden","message","my_team","invite"}];
        // an "invite" room's owner invites each player who comes online.
        public void Seed(string file)
        {
            if (!File.Exists(file)) return;
            foreach (JSONNode r in JSON.Parse(File.ReadAllText(file)).AsArray)
            {
                Client owner = Connect();
                Emit(owner, "register", r["owner"].ToString());
                Emit(owner, "create_lobby_room", r.ToString());
                Emit(owner, "join_lobby_room", new JSONClass { ["lobbyBattle_id"] = lastId.ToString(), ["my_team"] = r["my_team"] }.ToString());
                Emit(owner, "update_lobby_message", r.ToString());
                lobbies[lastId.ToString()].Invite = r["invite"].AsBool;
            }
        }

        public void Disconnect(Client c)
        {
            c.Closed = true;
            LeaveLobby(c);
            if (c.Room != null && c.Room.StartsWith("battle:"))
                foreach (Client p in Peers(c)) if (p != c) Send(p, "user_leave_battle", new JSONClass { ["user_id"] = c.User, ["nickname"] = c.Name });
            clients.Remove(c);
        }

        public void Emit(Client c, string ev, string json)
        {
            Received.Add(new KeyValuePair<string, string>(ev, json));
            JSONNode d = JSON.Parse(json) ?? new JSONClass();
            lobbies.TryGetValue(c.Room?.StartsWith("lobby:") == true ? c.Room.Substring(6) : "", out Lobby lobby);
            switch (ev)
            {
                case "register":
                    c.User = d["u"]; c.Name = d["n"]; c.Level = d["lv"];
                    Send(c, "register_response", Ok(new JSONClass()));
                    foreach (Lobby l in lobbies.Values.Where(l => l.Invite && l.Owner != c))
                        Send(c, "invite_friend_response", Ok(new JSONClass { ["lobby_id"] = l.Id, ["param"] = new JSONClass {
                            ["battle_id"] = l.Battle["battle_id"], ["battle_number"] = l.Battle["battle_number"], ["name"] = l.Battle["battle_name"] }.ToString() }));
                    break;
                case "test_socket":
                    foreach (Client p in Peers(c)) Send(p, "test_socket_response", Ok(new JSONClass { ["test"] = d }));
                    break;
                case "lobby_room_chat":
                    var said = new JSONClass { ["who"] = c.Name, ["time"] = Now(), ["message"] = d["message"], ["leaderPet"] = d["leaderPet"] };
                    foreach (Client p in Peers(c)) Send(p, "lobby_room_chat_response", Ok(said));
                    break;
                case "create_lobby_room":
                    var made = new Lobby { Id = NewId(), Owner = c, Battle = d["battle"], Pass = d["room_id"], Hidden = d["is_tutor"].AsBool, Near = d["hidden"].AsBool };
                    lobbies[made.Id] = made;
                    Send(c, "create_room_response", Ok(new JSONClass { ["battle"] = made.Battle, ["lobbyBattle_id"] = made.Id, ["message"] = "" }));
                    break;
                case "join_lobby_room":
                    if (!lobbies.TryGetValue(d["lobbyBattle_id"].Value, out Lobby room)) { Send(c, "join_room_response", Fail("ROOM_NOT_EXIST")); break; }
                    if (room != lobby) LeaveLobby(c);
                    c.Room = "lobby:" + room.Id; c.Team = d["my_team"]; c.Ready = false;
                    Send(c, "join_room_response", Ok(new JSONClass { ["room_detail"] = Detail(room) }));
                    foreach (Client p in Peers(c)) if (p != c) Send(p, "room_status_response", Ok(new JSONClass { ["room_detail"] = Detail(room) }));
                    break;
                case "get_lobby_rooms":
                    var rooms = new JSONClass();
                    foreach (Lobby l in lobbies.Values.Where(l => !l.Hidden))
                    {
                        rooms[l.Id] = new JSONClass { ["battle"] = l.Battle, ["message"] = l.Message, ["amount"] = new JSONData(Members(l).Count()),
                            ["room_id"] = l.Pass, ["host_username"] = l.Owner.Name };
                        // only a room kept to players near the owner's rank tells the rank
                        if (l.Near) rooms[l.Id]["lv"] = l.Owner.Level;
                    }
                    Send(c, "get_rooms_response", Ok(new JSONClass { ["rooms"] = rooms }));
                    break;
                case "get_coop_room_count":
                    Send(c, "get_coop_room_count_response", Ok(new JSONClass { ["room_count"] = new JSONData(lobbies.Values.Count(l => !l.Hidden)) }));
                    break;
                case "user_ready":
                case "edit_pet":
                case "update_lobby_message":
                    if (lobby == null) break;
                    if (ev == "user_ready") c.Ready = d["is_ready"].AsBool;
                    else if (ev == "edit_pet") c.Team = d["my_team"];
                    else lobby.Message = d["message"];
                    foreach (Client p in Peers(c))
                        Send(p, ev == "update_lobby_message" ? "room_message_response" : "room_status_response", Ok(new JSONClass { ["room_detail"] = Detail(lobby) }));
                    break;
                case "battle_enter":
                    if (lobby == null) break;
                    lobbies.Remove(lobby.Id);
                    battles++;
                    var entered = new JSONClass { ["battle_log_id"] = (700 + battles).ToString(), ["battle_coop_id"] = (800 + battles).ToString(), ["timestamp"] = Now() };
                    foreach (Client p in Peers(c)) Send(p, "battle_enter_response", Ok(entered));
                    break;
                case "leave_lobby_room":
                    LeaveLobby(c);
                    Send(c, "leave_lobby_response", Ok(new JSONClass()));
                    break;
                case "invite_friends":
                    if (lobby == null) break;
                    foreach (Client p in clients) if (p != c) Send(p, "invite_friend_response", Ok(new JSONClass { ["lobby_id"] = lobby.Id, ["param"] = d["param"] }));
                    break;
                case "join_battle":
                    LeaveLobby(c, false);
                    c.Room = "battle:" + d["battle_log_id"].Value; c.Pet = d["pet_id"];
                    var users = new JSONClass();
                    foreach (Client p in Peers(c)) users[p.Name] = p.Pet;
                    // a coop room's battle (log ids from battle_enter) is not answered: its client listens for the others' broadcasts only
                    bool coopBattle = int.TryParse(d["battle_log_id"].Value, out int log) && log > 700 && log <= 700 + battles;
                    var joined = new JSONClass { ["battle_user_list"] = users };
                    string more = Path.Combine(Data, "socket", "join_battle.json");
                    if (File.Exists(more)) { JSONNode m = JSON.Parse(File.ReadAllText(more)); foreach (string k in m.Keys) joined[k] = m[k]; }
                    if (!coopBattle) Send(c, "join_battle_response", Ok(joined));
                    foreach (Client p in Peers(c)) if (p != c) Send(p, "user_join_battle", new JSONClass { ["nickname"] = c.Name, ["pet_id"] = c.Pet });
                    break;
                case "battle_round_end":
                    // a guild boss's fighters see each other's damage
                    foreach (Client p in Peers(c)) if (p != c)
                        Send(p, "battle_status", new JSONClass { ["user_id"] = c.User, ["nickname"] = c.Name, ["wave_id"] = d["wave_id"], ["waves"] = d["wave"] });
                    goto case "battle_end";
                case "battle_end":
                    Send(c, ev + "_response", Ok(new JSONClass()));
                    break;
                case "guild_crusade_player_count":
                    int count = clients.Count(p => p.Room == "battle:" + d["battle_log_id"].Value);
                    Send(c, "guildCrusadePlayerCount_response", Ok(new JSONClass { ["player_count"] = new JSONData(count) }));
                    break;
                case "guild_boss_buff_trigger":
                    var buff = new JSONClass { ["user_id"] = c.User, ["guild_id"] = d["guild_id"], ["buff_id"] = d["buff_id"], ["buff_end_time"] = (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 600).ToString() };
                    foreach (Client p in Peers(c)) Send(p, "guild_boss_buff_trigger_response", Ok(buff));
                    break;
            }
        }

        // The clients in the same room (the lobby for those in none), the sender included.
        IEnumerable<Client> Peers(Client c) => clients.Where(p => p.Room == c.Room).ToList();
        IEnumerable<Client> Members(Lobby l) => clients.Where(p => p.Room == "lobby:" + l.Id);

        // The owner leaving closes the room; others leaving change it. notify false: the room's members go on to its battle.
        void LeaveLobby(Client c, bool notify = true)
        {
            if (c.Room == null || !c.Room.StartsWith("lobby:")) return;
            lobbies.TryGetValue(c.Room.Substring(6), out Lobby l);
            c.Room = null;
            if (l == null || !notify) return;
            if (l.Owner == c) lobbies.Remove(l.Id);
            foreach (Client p in Members(l).ToList())
            {
                if (l.Owner == c) { p.Room = null; Send(p, "quit_room_response", Ok(new JSONClass())); }
                else Send(p, "room_status_response", Ok(new JSONClass { ["room_detail"] = Detail(l) }));
            }
        }

        JSONClass Detail(Lobby l)
        {
            var users = new JSONClass();
            foreach (Client p in Members(l))
                users[p.User] = new JSONClass { ["name"] = p.Name, ["lv"] = p.Level, ["is_ready"] = new JSONData(p.Ready), ["my_team"] = p.Team ?? new JSONClass() };
            return new JSONClass { ["lobbyId"] = l.Id, ["battle"] = l.Battle, ["message"] = l.Message, ["room_id"] = l.Pass, ["owner"] = l.Owner.User, ["users"] = users };
        }

        static void Send(Client c, string ev, JSONNode data) => c.Inbox.Enqueue(new KeyValuePair<string, string>(ev, data.ToString()));
        static JSONClass Ok(JSONNode response) => new JSONClass { ["success"] = new JSONData(true), ["response"] = response };
        static JSONClass Fail(string code) => new JSONClass { ["success"] = new JSONData(false), ["error_code"] = code, ["error_message"] = "" };
        string NewId() => (++lastId).ToString();
        static string Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
    }
}
