"""Stand-in for the arm's controller: keeps the state of one six-joint arm, takes one command a line on
127.0.0.1:10001 from the native library's stand-in (stubs/controller_api.c), answers one line and
prints `<command line> -> <answer>` for each."""
import functools
import math
import socketserver
import threading
import time

# Standard Denavit-Hartenberg rows (d mm, a mm, alpha degrees); each joint's value is its angle.
DH = [(120, 0, 90), (0, 400, 0), (0, 350, 0), (115, 0, 90), (115, 0, -90), (105, 0, 0)]
arm = {"powered": False, "enabled": False, "speed": 1.0, "collision": 0, "tools": {0: [0.0] * 6},
       "tool": 0, "joints": [0.0] * 6, "program": None, "poses": [], "running": False}


def mul(a, b):
    return [[sum(a[i][k] * b[k][j] for k in range(4)) for j in range(4)] for i in range(4)]


def link(theta, d, a, alpha):
    ct, st = math.cos(math.radians(theta)), math.sin(math.radians(theta))
    ca, sa = math.cos(math.radians(alpha)), math.sin(math.radians(alpha))
    return [[ct, -st * ca, st * sa, a * ct], [st, ct * ca, -ct * sa, a * st], [0, sa, ca, d], [0, 0, 0, 1]]


def frame(pose):
    """The matrix of a pose x y z rx ry rz (mm, degrees), its rotation Rz(rz)·Ry(ry)·Rx(rx)."""
    x, y, z = pose[:3]
    cx, cy, cz = (math.cos(math.radians(v)) for v in pose[3:])
    sx, sy, sz = (math.sin(math.radians(v)) for v in pose[3:])
    return [[cz * cy, cz * sy * sx - sz * cx, cz * sy * cx + sz * sx, x],
            [sz * cy, sz * sy * sx + cz * cx, sz * sy * cx - cz * sx, y],
            [-sy, cy * sx, cy * cx, z], [0, 0, 0, 1]]


def differences(target, joints):
    """The twelve differences between the target's [R | p] and the one the active tool reaches."""
    links = [link(q, *row) for q, row in zip(joints, DH)]
    reached = functools.reduce(mul, links + [frame(arm["tools"][arm["tool"]])])
    return [target[i][j] - reached[i][j] for i in range(3) for j in range(4)]


def solve(a):
    """Gaussian elimination with partial pivoting on an augmented matrix; None when it is singular."""
    n = len(a)
    for c in range(n):
        p = max(range(c, n), key=lambda r: abs(a[r][c]))
        if abs(a[p][c]) < 1e-12:
            return None
        a[c], a[p] = a[p], a[c]
        for r in range(c + 1, n):
            f = a[r][c] / a[c][c]
            a[r] = [x - f * y for x, y in zip(a[r], a[c])]
    x = [0.0] * n
    for r in reversed(range(n)):
        x[r] = (a[r][n] - sum(a[r][k] * x[k] for k in range(r + 1, n))) / a[r][r]
    return x


def inverse(pose, reference):
    """Gauss-Newton from the reference joints: the joints wrapped into [-180, 180), or None when the
    pose is out of reach."""
    target, q, h = frame(pose), list(reference), 1e-6
    for _ in range(100):
        e = differences(target, q)
        if max(map(abs, e)) < 1e-6:
            return [(v + 180) % 360 - 180 for v in q]
        jacobian = []
        for j in range(6):
            moved = q[:j] + [q[j] + h] + q[j + 1:]
            jacobian.append([(a - b) / h for a, b in zip(e, differences(target, moved))])
        step = solve([[sum(x * y for x, y in zip(jacobian[r], jacobian[c])) for c in range(6)]
                      + [sum(x * y for x, y in zip(jacobian[r], e))] for r in range(6)])
        if step is None:
            return None
        scale = min(1.0, 10 / (max(map(abs, step)) or 1))
        q = [v + scale * s for v, s in zip(q, step)]
    return None


def solve_all(poses, joints):
    """Solves each pose in turn, the first from joints, each next from the last solution."""
    for pose in poses:
        joints = inverse(pose, joints)
        if joints is None:
            return None
    return joints


def floats(words):
    return [float(v) for v in words]


def read_poses(name):
    with open(name) as f:
        return [floats(line.split()) for line in f if line.strip()]


def play():
    for pose in arm["poses"]:
        joints = inverse(pose, arm["joints"])
        if joints is None:
            break
        arm["joints"] = joints
        time.sleep(0.1 / arm["speed"])
    arm["running"] = False


def answer(line):
    command, *args = line.split()
    if command == "power_on":
        arm["powered"] = True
        return 1
    if command == "enable_robot":
        arm["enabled"] = arm["powered"]
        return int(arm["enabled"])
    if command == "setSpeedRatio" and 0 < float(args[0]) <= 1:
        arm["speed"] = float(args[0])
        return 1
    if command == "setTcp":
        arm["tools"][int(args[0])] = floats(args[1:7])
        return 1
    if command == "selectTcp" and int(args[0]) in arm["tools"]:
        arm["tool"] = int(args[0])
        return 1
    if command == "setCollisionLevel" and 0 <= int(args[0]) <= 5:
        arm["collision"] = int(args[0])
        return 1
    if command == "jointMove" and arm["enabled"]:
        arm["joints"] = floats(args[:6])
        return 1
    if command == "getInvJointPos":
        joints = inverse(floats(args[:6]), floats(args[6:12]))
        return "1 " + " ".join(f"{v:.6f}" for v in joints) if joints else 0
    if command == "checkFileData":
        try:
            poses = read_poses(args[0])
        except OSError:
            return "no such file"
        ok = solve_all(poses, floats(args[1:7]))
        return f"{len(poses)} points ok" if ok else "out of reach"
    if command == "loadDataFile":
        poses = read_poses(args[0])
        if solve_all(poses, arm["joints"]) is None:
            return 0
        arm["program"], arm["poses"] = args[0], poses
        return 1
    if command == "playProgram" and arm["enabled"] and args[0] == arm["program"] and not arm["running"]:
        arm["running"] = True
        threading.Thread(target=play, daemon=True).start()
        return 1
    if command == "getProgramSts":
        return "running" if arm["running"] else "idle"
    return 0


class Handler(socketserver.StreamRequestHandler):
    def handle(self):
        for raw in self.rfile:
            line = raw.decode().strip()
            try:
                reply = answer(line)
            except (ValueError, IndexError, OSError):
                reply = 0
            print(f"{line} -> {reply}", flush=True)
            self.wfile.write(f"{reply}\n".encode())


if __name__ == "__main__":
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    with socketserver.ThreadingTCPServer(("127.0.0.1", 10001), Handler) as server:
        server.serve_forever()
