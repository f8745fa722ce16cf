// Stand-in for NSSynchronizeC.dll, the maker's native message library, which can't be had here.
// It exports the cdecl entry points NSSynchronize declares and does their work for real:
// geometry messages and requests holding UTF-16 strings, a common message service with request
// and message buffers and a delegate, a TCP server on 127.0.0.1 and its clients, the listening
// ports of this machine read from /proc, and named events as POSIX named semaphores.
#include <arpa/inet.h>
#include <dirent.h>
#include <fcntl.h>
#include <netdb.h>
#include <poll.h>
#include <semaphore.h>
#include <sys/socket.h>
#include <unistd.h>
#include <atomic>
#include <cerrno>
#include <chrono>
#include <climits>
#include <condition_variable>
#include <cstdint>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <ctime>
#include <fstream>
#include <map>
#include <mutex>
#include <sstream>
#include <string>
#include <vector>

#define EXPORT extern "C" __attribute__((visibility("default")))

typedef void (*ServiceDelegate)();

struct GeoMessage { int32_t geoType = 0; std::u16string geoBuf, layer, textContent; };
struct GeoRequest { std::u16string value; };

// The block GetListFromUnmanagedRegion reads: [pointer to int count][pointer to item array].
struct ListBlock { int *count; void **items; };
struct PointerList {
    int count = 0;
    std::vector<void *> items;
    ListBlock block{};
    ListBlock *Fill(const std::vector<void *> &from) {
        items = from;
        count = (int)items.size();
        block.count = &count;
        block.items = items.data();
        return &block;
    }
};

struct CommonService {
    std::vector<GeoRequest *> requests;
    std::vector<GeoMessage *> messages;
    ServiceDelegate serviceDelegate = nullptr;
    PointerList requestList, messageList;
};
struct AsyncService { };
struct Client {
    std::string host;
    uint16_t port;
    PointerList replies;
};

static std::u16string Str(const char16_t *s) { return s ? std::u16string(s) : std::u16string(); }

// ---- messages and requests ----
EXPORT void *CreateNSGeoMessage() { return new GeoMessage(); }
EXPORT void DeleteNSGeoMessage(GeoMessage *m) { delete m; }
EXPORT int GetNSGeoM_GeoType(GeoMessage *m) { return m->geoType; }
EXPORT void SetNSGeoM_GeoType(GeoMessage *m, int t) { m->geoType = t; }
EXPORT const char16_t *GetNSGeoM_GeoBuf(GeoMessage *m) { return m->geoBuf.c_str(); }
EXPORT void SetNSGeoM_GeoBuf(GeoMessage *m, const char16_t *s) { m->geoBuf = Str(s); }
EXPORT const char16_t *GetNSGeoM_Layer(GeoMessage *m) { return m->layer.c_str(); }
EXPORT void SetNSGeoM_Layer(GeoMessage *m, const char16_t *s) { m->layer = Str(s); }
EXPORT const char16_t *GetNSGeoM_TextContent(GeoMessage *m) { return m->textContent.c_str(); }
EXPORT void SetNSGeoM_TextContent(GeoMessage *m, const char16_t *s) { m->textContent = Str(s); }
EXPORT void *CreateNSGeoRequest() { return new GeoRequest(); }
EXPORT void DeleteNSGeoRequest(GeoRequest *r) { delete r; }
EXPORT const char16_t *GetGeoRequestValue(GeoRequest *r) { return r->value.c_str(); }
EXPORT void SetGeoRequestValue(GeoRequest *r, const char16_t *s) { r->value = Str(s); }

// ---- wire format: u8 op, u32 count, items; the reply is u32 count, messages ----
enum : uint8_t { OP_GET = 'G', OP_SEND = 'S', OP_ASYNC = 'A' };

struct Writer {
    std::string data;
    void U32(uint32_t v) { data.append((const char *)&v, 4); }
    void Text(const std::u16string &s) { U32((uint32_t)s.size()); data.append((const char *)s.data(), s.size() * 2); }
    void Message(const GeoMessage *m) { U32((uint32_t)m->geoType); Text(m->geoBuf); Text(m->layer); Text(m->textContent); }
};

static bool ReadAll(int fd, void *buf, size_t n) {
    char *p = (char *)buf;
    while (n > 0) {
        ssize_t r = recv(fd, p, n, 0);
        if (r <= 0) return false;
        p += r; n -= (size_t)r;
    }
    return true;
}
static bool WriteAll(int fd, const std::string &data) {
    size_t done = 0;
    while (done < data.size()) {
        ssize_t r = send(fd, data.data() + done, data.size() - done, MSG_NOSIGNAL);
        if (r <= 0) return false;
        done += (size_t)r;
    }
    return true;
}
static bool ReadU32(int fd, uint32_t &v) { return ReadAll(fd, &v, 4); }
static bool ReadText(int fd, std::u16string &s) {
    uint32_t n;
    if (!ReadU32(fd, n) || n > (1u << 28)) return false;
    s.resize(n);
    return n == 0 || ReadAll(fd, &s[0], n * 2);
}
static GeoMessage *ReadMessage(int fd) {
    GeoMessage *m = new GeoMessage();
    uint32_t t;
    if (ReadU32(fd, t) && ReadText(fd, m->geoBuf) && ReadText(fd, m->layer) && ReadText(fd, m->textContent)) {
        m->geoType = (int32_t)t;
        return m;
    }
    delete m;
    return nullptr;
}

// ---- server ----
static std::mutex g_serverMutex;
static std::condition_variable g_serverStopped;
static CommonService *g_commonService = nullptr;
static AsyncService *g_asyncService = nullptr;
static std::atomic<bool> g_stopRequested(false);
static bool g_serverRunning = false;

EXPORT void *CreateCommonMessageService() { return new CommonService(); }
EXPORT void *CreateAsyncCommonMessageService() { return new AsyncService(); }
EXPORT void DestroyAsyncCommonMessageService(AsyncService *s) {
    std::lock_guard<std::mutex> lock(g_serverMutex);
    if (g_asyncService == s) g_asyncService = nullptr;
    delete s;
}
EXPORT void RegisterCommonMessageServiceDelegate(CommonService *s, ServiceDelegate d) { s->serviceDelegate = d; }
EXPORT void RegisterSynchronizeService(CommonService *s) { std::lock_guard<std::mutex> lock(g_serverMutex); g_commonService = s; }
EXPORT void RegisterAsynchronizeService(AsyncService *s) { std::lock_guard<std::mutex> lock(g_serverMutex); g_asyncService = s; }

EXPORT void ClearCommonMessageServiceBuf(CommonService *s) {
    for (auto m : s->messages) delete m;
    s->messages.clear();
}
EXPORT void AddCommonMessageServiceBuf(CommonService *s, GeoMessage *m) { s->messages.push_back(new GeoMessage(*m)); }
EXPORT void *GetCommonMessageServiceBuf(CommonService *s) {
    return s->messageList.Fill(std::vector<void *>(s->messages.begin(), s->messages.end()));
}
EXPORT void ClearCommonMessageRequestBuf(CommonService *s) {
    for (auto r : s->requests) delete r;
    s->requests.clear();
}
EXPORT void AddCommonMessageRequestBuf(CommonService *s, GeoRequest *r) { s->requests.push_back(new GeoRequest(*r)); }
EXPORT void *GetCommonMessageRequestBuf(CommonService *s) {
    return s->requestList.Fill(std::vector<void *>(s->requests.begin(), s->requests.end()));
}
EXPORT void DestroyCommonMessageService(CommonService *s) {
    {
        std::lock_guard<std::mutex> lock(g_serverMutex);
        if (g_commonService == s) g_commonService = nullptr;
    }
    ClearCommonMessageServiceBuf(s);
    ClearCommonMessageRequestBuf(s);
    delete s;
}

// One client call: the sent requests replace the request buffer, the delegate runs, and the
// message buffer is sent back and emptied.
static void Answer(CommonService *s, std::vector<GeoRequest *> &requests, Writer &reply) {
    ClearCommonMessageRequestBuf(s);
    s->requests.swap(requests);
    if (s->serviceDelegate) s->serviceDelegate();
    reply.U32((uint32_t)s->messages.size());
    for (auto m : s->messages) reply.Message(m);
    ClearCommonMessageServiceBuf(s);
}

static void Serve(int fd) {
    uint8_t op;
    uint32_t count;
    if (!ReadAll(fd, &op, 1) || !ReadU32(fd, count)) return;
    Writer reply;
    CommonService *service;
    AsyncService *asyncService;
    {
        std::lock_guard<std::mutex> lock(g_serverMutex);
        service = g_commonService;
        asyncService = g_asyncService;
    }
    if (op == OP_SEND) {
        std::vector<GeoMessage *> received;
        for (uint32_t i = 0; i < count; i++) {
            GeoMessage *m = ReadMessage(fd);
            if (!m) break;
            received.push_back(m);
        }
        if (service) service->messages.insert(service->messages.end(), received.begin(), received.end());
        else for (auto m : received) delete m;
        reply.U32(0);
    } else {
        std::vector<GeoRequest *> requests;
        for (uint32_t i = 0; i < count; i++) {
            GeoRequest *r = new GeoRequest();
            if (!ReadText(fd, r->value)) { delete r; break; }
            requests.push_back(r);
        }
        if (service && (op == OP_GET || (op == OP_ASYNC && asyncService))) Answer(service, requests, reply);
        else reply.U32(0);
        for (auto r : requests) delete r;
    }
    WriteAll(fd, reply.data);
}

// Serves on 127.0.0.1:port until ShutDownServer; returns null when the port can't be had.
EXPORT void *StartSynchronizeServer(uint16_t port) {
    int fd = socket(AF_INET, SOCK_STREAM, 0);
    if (fd < 0) return nullptr;
    int yes = 1;
    setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &yes, sizeof yes);
    sockaddr_in addr{};
    addr.sin_family = AF_INET;
    addr.sin_port = htons(port);
    addr.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (bind(fd, (sockaddr *)&addr, sizeof addr) != 0 || listen(fd, 16) != 0) {
        close(fd);
        return nullptr;
    }
    {
        std::lock_guard<std::mutex> lock(g_serverMutex);
        g_serverRunning = true;
        g_stopRequested = false;
    }
    while (!g_stopRequested) {
        pollfd p{fd, POLLIN, 0};
        if (poll(&p, 1, 50) <= 0) continue;
        int client = accept(fd, nullptr, nullptr);
        if (client < 0) continue;
        Serve(client);
        close(client);
    }
    close(fd);
    {
        std::lock_guard<std::mutex> lock(g_serverMutex);
        g_serverRunning = false;
    }
    g_serverStopped.notify_all();
    return nullptr;
}

// Stops the process's server and returns once its port is free.
EXPORT void ShutDownServer() {
    std::unique_lock<std::mutex> lock(g_serverMutex);
    if (!g_serverRunning) return;
    g_stopRequested = true;
    g_serverStopped.wait_for(lock, std::chrono::seconds(10), [] { return !g_serverRunning; });
}

// ---- clients ----
static int Connect(const Client *c) {
    addrinfo hints{}, *found = nullptr;
    hints.ai_family = AF_INET;
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(c->host.c_str(), std::to_string(c->port).c_str(), &hints, &found) != 0) return -1;
    int fd = socket(AF_INET, SOCK_STREAM, 0);
    if (fd >= 0 && connect(fd, found->ai_addr, found->ai_addrlen) != 0) {
        close(fd);
        fd = -1;
    }
    freeaddrinfo(found);
    return fd;
}

// Sends one call and reads the replies; false when nobody answers.
static bool Call(const Client *c, const Writer &call, std::vector<GeoMessage *> &replies) {
    int fd = Connect(c);
    if (fd < 0) return false;
    uint32_t count = 0;
    bool ok = WriteAll(fd, call.data) && ReadU32(fd, count);
    for (uint32_t i = 0; ok && i < count; i++) {
        GeoMessage *m = ReadMessage(fd);
        if (!m) ok = false;
        else replies.push_back(m);
    }
    close(fd);
    return ok;
}

static Writer RequestCall(uint8_t op, GeoRequest **requests, int count) {
    Writer w;
    w.data.push_back((char)op);
    w.U32((uint32_t)count);
    for (int i = 0; i < count; i++) w.Text(requests[i]->value);
    return w;
}

static void FirstReply(const Client *c, uint8_t op, GeoRequest *request, GeoMessage *message) {
    std::vector<GeoMessage *> replies;
    Call(c, RequestCall(op, &request, 1), replies);
    if (!replies.empty()) *message = *replies[0];
    for (auto m : replies) delete m;
}

EXPORT void *CreateNSCommonMessageClientService(uint16_t port, const char *host) {
    return new Client{host ? host : "localhost", port, {}};
}
EXPORT void DeleteNSCommonMessageClientService(Client *c) { delete c; }
EXPORT void *CreateNSAsyncCommonMessageClientService(uint16_t port) { return new Client{"localhost", port, {}}; }
EXPORT void DeleteNSAsyncCommonMessageClientService(Client *c) { delete c; }

EXPORT void GetSynchronizeCADObject(Client *c, GeoRequest *request, GeoMessage *message) { FirstReply(c, OP_GET, request, message); }
EXPORT void GetAsyncCommonMessage(Client *c, GeoRequest *request, GeoMessage *message) { FirstReply(c, OP_ASYNC, request, message); }

// The returned messages belong to the caller; the block stays valid until the next call.
EXPORT void *GetSynchronizeCADObjectStream(Client *c, GeoRequest **requests, int count) {
    std::vector<GeoMessage *> replies;
    if (!Call(c, RequestCall(OP_GET, requests, count), replies)) {
        for (auto m : replies) delete m;
        return nullptr;
    }
    return c->replies.Fill(std::vector<void *>(replies.begin(), replies.end()));
}

EXPORT void SendSynchronizeCADObjectStream(Client *c, GeoMessage **messages, int count) {
    Writer w;
    w.data.push_back((char)OP_SEND);
    w.U32((uint32_t)count);
    for (int i = 0; i < count; i++) w.Message(messages[i]);
    std::vector<GeoMessage *> replies;
    Call(c, w, replies);
    for (auto m : replies) delete m;
}

// ---- port monitor ----
struct PortPair { uint32_t portId; char16_t *value; };
struct PortPairs { int *count; PortPair *pairs; int n; };

static std::map<unsigned long, int> SocketOwners() {
    std::map<unsigned long, int> owners;
    DIR *proc = opendir("/proc");
    if (!proc) return owners;
    while (dirent *p = readdir(proc)) {
        int pid = atoi(p->d_name);
        if (pid <= 0) continue;
        std::string fdDir = std::string("/proc/") + p->d_name + "/fd";
        DIR *fds = opendir(fdDir.c_str());
        if (!fds) continue;
        while (dirent *f = readdir(fds)) {
            char target[128];
            ssize_t n = readlink((fdDir + "/" + f->d_name).c_str(), target, sizeof target - 1);
            if (n <= 0) continue;
            target[n] = 0;
            unsigned long inode;
            if (sscanf(target, "socket:[%lu]", &inode) == 1) owners.emplace(inode, pid);
        }
        closedir(fds);
    }
    closedir(proc);
    return owners;
}

EXPORT void *FindSynchronizeAllOccupiedPorts() {
    std::map<uint32_t, unsigned long> listening;
    for (const char *table : {"/proc/net/tcp", "/proc/net/tcp6"}) {
        std::ifstream in(table);
        std::string line;
        std::getline(in, line);
        while (std::getline(in, line)) {
            std::istringstream fields(line);
            std::string slot, local, remote, state, queues, timer, retransmits, uid, timeout;
            unsigned long inode = 0;
            fields >> slot >> local >> remote >> state >> queues >> timer >> retransmits >> uid >> timeout >> inode;
            size_t colon = local.rfind(':');
            if (state != "0A" || colon == std::string::npos) continue;
            listening.emplace((uint32_t)strtoul(local.c_str() + colon + 1, nullptr, 16), inode);
        }
    }
    std::map<unsigned long, int> owners = SocketOwners();
    PortPairs *result = new PortPairs();
    result->n = (int)listening.size();
    result->count = &result->n;
    result->pairs = new PortPair[listening.size()];
    int i = 0;
    for (auto &entry : listening) {
        auto owner = owners.find(entry.second);
        std::string pid = std::to_string(owner == owners.end() ? 0 : owner->second);
        std::u16string text(pid.begin(), pid.end());
        char16_t *value = new char16_t[text.size() + 1];
        std::copy(text.begin(), text.end(), value);
        value[text.size()] = 0;
        result->pairs[i++] = PortPair{entry.first, value};
    }
    return result;
}

EXPORT void DeleteSynchronizePortPairsDic(PortPairs *p) {
    for (int i = 0; i < p->n; i++) delete[] p->pairs[i].value;
    delete[] p->pairs;
    delete p;
}

// ---- named events ----
struct NamedEvent { sem_t *sem; std::string name; bool created; };

static std::string EventName(const char16_t *guid) {
    std::string name = "/EVTANIX_";
    for (const char16_t *c = guid; c && *c; c++) name.push_back(*c < 128 ? (char)*c : '_');
    return name;
}
// Creating a name that is already there opens the existing event, as a Windows named event does.
static void *OpenEvent(const char16_t *guid, bool create) {
    std::string name = EventName(guid);
    sem_t *sem = create ? sem_open(name.c_str(), O_CREAT | O_EXCL, 0666, 0) : SEM_FAILED;
    bool created = sem != SEM_FAILED;
    if (!created) sem = sem_open(name.c_str(), 0);
    if (sem == SEM_FAILED) return nullptr;
    return new NamedEvent{sem, name, created};
}
EXPORT void *CreateEVTANIXEvent(const char16_t *guid) { return OpenEvent(guid, true); }
EXPORT void *OpenEVTANIXEvent(const char16_t *guid) { return OpenEvent(guid, false); }
EXPORT void SetEVTANIXEvent(NamedEvent *e) { if (e) sem_post(e->sem); }

// Waits until the event is set or the milliseconds pass; UINT64_MAX waits with no limit.
EXPORT void WaitEVTANIXEvent(NamedEvent *e, uint64_t milliseconds) {
    if (!e) return;
    if (milliseconds == UINT64_MAX) {
        while (sem_wait(e->sem) != 0 && errno == EINTR) { }
        return;
    }
    timespec until;
    clock_gettime(CLOCK_REALTIME, &until);
    uint64_t ns = (uint64_t)until.tv_nsec + (milliseconds % 1000) * 1000000ull;
    until.tv_sec += (time_t)(milliseconds / 1000 + ns / 1000000000ull);
    until.tv_nsec = (long)(ns % 1000000000ull);
    while (sem_timedwait(e->sem, &until) != 0 && errno == EINTR) { }
}

// Only the handle that created the name removes it; handles still open elsewhere keep working.
EXPORT void CloseEVTANIXEvent(NamedEvent *e) {
    if (!e) return;
    sem_close(e->sem);
    if (e->created) sem_unlink(e->name.c_str());
    delete e;
}
