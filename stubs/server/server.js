// Stand-in for the admin server that CallAdmin connects to (a server that commands game servers,
// not part of this project). It lets the client's code run: it answers what the client emits, in
// the shapes that the client reads, for the users and groups of users.json; changes stay in memory.
// Each line typed on standard input, "EVENT JSON", is sent to every client, so that events such as
// "notification", "chat", "rcon", "offline", "user_add" and "message" can be tried by hand.
// It listens on the port in the environment variable PORT, 3000 by default.
const fs = require('fs');
const path = require('path');
const readline = require('readline');
const { Server } = require('socket.io');

const data = JSON.parse(fs.readFileSync(path.join(__dirname, 'users.json'), 'utf8'));
const port = Number(process.env.PORT || 3000);
const io = new Server(port);
// The user that each connected socket has logged in as, by socket id.
const sessions = new Map();

function describe(user, socket) {
  return {
    id: user.id,
    this: sessions.get(socket.id) === user,
    name: user.name,
    uuid: user.uuid,
    online: [...sessions.values()].includes(user),
    admin: user.admin,
    permissions: user.permissions,
    group: data.groups.find((group) => group.id === user.group)
  };
}

io.on('connection', (socket) => {
  socket.on('disconnect', () => sessions.delete(socket.id));

  socket.on('ping', (ack) => ack());

  // The reply is (accepted, admin, client acting as a server).
  socket.on('authenticate', (asServer, name, domain, password, ack) => {
    const user = data.users.find((candidate) => candidate.name === name && candidate.password === password);
    if (user) sessions.set(socket.id, user);
    ack(Boolean(user), Boolean(user && user.admin), false);
  });

  socket.on('fetch_clients', (ack) => ack({ data: data.users.map((user) => describe(user, socket)) }));

  socket.on('fetch_groups', (ack) => ack({ data: data.groups }));

  socket.on('command', (text) => socket.emit('console', text));

  socket.on('message', (text) => {
    const message = JSON.parse(text);
    socket.emit('message', {
      localId: message.id,
      from: message.target,
      display: message.sender,
      content: message.text,
      server: '',
      serverId: message.server,
      close: Boolean(message.close),
      ticket: Boolean(message.ticket),
      history: false
    });
  });

  socket.on('delete_user', (uuid, ack) => {
    const index = data.users.findIndex((user) => user.uuid === uuid);
    if (index >= 0) {
      data.users.splice(index, 1);
      socket.broadcast.emit('user_remove', uuid);
    }
    ack(index >= 0);
  });

  // The text is the JSON of the client's ServerClientModel.ToJson.
  socket.on('update_user', (text, ack) => {
    const model = JSON.parse(text);
    const user = data.users.find((candidate) => candidate.uuid === model.UUID);
    if (user) {
      user.name = model.Name;
      user.admin = model.Admin;
      user.permissions = model.Permissions;
      user.group = model.Group.Id;
    }
    ack(Boolean(user));
  });
});

readline.createInterface({ input: process.stdin }).on('line', (line) => {
  const [event, ...json] = line.trim().split(' ');
  if (!event) return;
  try {
    io.emit(event, ...(json.length ? [JSON.parse(json.join(' '))] : []));
  } catch (error) {
    console.log('Not sent: ' + error.message);
  }
});

console.log('CallAdmin stand-in server listening on port ' + port);
