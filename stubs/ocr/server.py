# Stand-in for the text-recognition web service (general and formula endpoints),
# computed by Debian's tesseract; for local runs and tests only.
# Usage: /usr/bin/python3 stubs/ocr/server.py [PORT]   (else $OCR_STUB_PORT, else 8091)
import base64, email, email.policy, json, os, re, subprocess, sys, tempfile, uuid
from html.parser import HTMLParser
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

TESSERACT = "/usr/bin/tesseract"
LINE_CLASSES = {"ocr_line", "ocr_caption", "ocr_header", "ocr_textfloat"}
CJK = "\u2e80-\u2fff\u3000-\u303f\u3400-\u4dbf\u4e00-\u9fff\uf900-\ufaff\uff00-\uffef"
VOID = {"meta", "br", "img", "link", "hr", "input"}


def bbox(title):
    m = re.search(r"\b(?:bbox|x_bboxes) (-?\d+) (-?\d+) (-?\d+) (-?\d+)", title or "")
    return [int(v) for v in m.groups()] if m else None


class Hocr(HTMLParser):
    """Collects text lines (with word and character boxes) and picture blocks."""

    def __init__(self):
        super().__init__()
        self.stack, self.lines, self.photos = [], [], []
        self.line = self.word = self.char = None

    def handle_starttag(self, tag, attrs):
        if tag in VOID:
            return
        a = dict(attrs)
        cls = a.get("class", "")
        self.stack.append(cls)
        box = bbox(a.get("title"))
        if cls in LINE_CLASSES and box:
            self.line = {"box": box, "words": []}
        elif cls == "ocrx_word" and box:
            self.word = {"box": box, "text": "", "chars": []}
        elif cls == "ocrx_cinfo" and box and self.word is not None:
            self.char = {"box": box, "text": ""}
        elif cls == "ocr_photo" and box:
            self.photos.append(box)

    def handle_endtag(self, tag):
        if tag in VOID or not self.stack:
            return
        cls = self.stack.pop()
        if cls == "ocrx_cinfo" and self.char is not None:
            self.word["chars"].append(self.char)
            self.char = None
        elif cls == "ocrx_word" and self.word is not None:
            if self.line is not None:
                self.line["words"].append(self.word)
            self.word = None
        elif cls in LINE_CLASSES and self.line is not None:
            self.lines.append(self.line)
            self.line = None

    def handle_data(self, data):
        if self.char is not None:
            self.char["text"] += data
        elif self.word is not None:
            self.word["text"] += data


def run(args):
    env = dict(os.environ)
    env.setdefault("OMP_THREAD_LIMIT", "1")  # parallel requests: one thread per tesseract
    p = subprocess.run([TESSERACT] + args, capture_output=True, env=env, timeout=180)
    if p.returncode != 0:
        err = p.stderr.decode("utf-8", "replace").strip().splitlines()
        raise ValueError("tesseract failed: " + (err[-1] if err else "exit %d" % p.returncode))
    return p.stdout.decode("utf-8", "replace")


def general(path, outbase):
    run([path, outbase, "-l", "chi_sim+eng", "--psm", "3", "-c", "hocr_char_boxes=1", "hocr"])
    parser = Hocr()
    with open(outbase + ".hocr", encoding="utf-8") as f:
        parser.feed(f.read())
    lines, content = [], []
    for ln in sorted(parser.lines, key=lambda l: (l["box"][1], l["box"][0])):
        x1, top, x2, bottom = ln["box"]
        words, entries = [], []
        for w in ln["words"]:
            parts = [(c["box"][0], c["text"].strip()) for c in w["chars"]] or [(w["box"][0], w["text"].strip())]
            parts = [(x, v) for x, v in parts if v]
            entries += [{"x": x, "y": top, "height": bottom - top, "value": v} for x, v in parts]
            if parts:
                words.append("".join(v for _, v in parts))
        text = re.sub(r"(?<=[%s]) (?=[%s])" % (CJK, CJK), "", " ".join(words))
        if text.strip():
            lines.append({"type": "p", "data": entries})
            content.append(text)
    recognition = {"ocrId": uuid.uuid4().hex, "ocrLinesList": lines} if lines else None
    return {"recognition": recognition, "content": content, "loc": parser.photos}


def formula(path, outbase):
    text = run([path, "stdout", "-l", "eng+chi_sim", "--psm", "6"])
    joined = " ".join(l.strip() for l in text.splitlines() if l.strip())
    return {"recognition": {"ocrId": uuid.uuid4().hex, "formulaData": joined}, "content": [], "loc": []}


def form_fields(ctype, body):
    """Returns {name: str or bytes} from an urlencoded or multipart body."""
    if ctype.lower().startswith("multipart/form-data"):
        msg = email.message_from_bytes(b"Content-Type: " + ctype.encode() + b"\r\n\r\n" + body,
                                       policy=email.policy.HTTP)
        out = {}
        for part in msg.iter_parts():
            name, data = part.get_param("name", header="content-disposition"), part.get_payload(decode=True)
            if name:
                out[name] = data if part.get_filename() else data.decode("utf-8", "replace")
        return out
    # parse_qs turns a literal '+' into a space and %2B into '+', as the form encoding says.
    return {k: v[0] for k, v in parse_qs(body.decode("utf-8", "replace"), keep_blank_values=True).items()}


def image_bytes(fields):
    img = fields.get("img")
    if not img:
        raise ValueError("missing img")
    if isinstance(img, bytes):  # multipart file upload: the image itself
        return img
    img = re.sub(r"^data:[^,]*,", "", img.strip())
    if " " in img:
        raise ValueError("img has spaces: '+' in base64 must be sent percent-encoded as %2B")
    try:
        data = base64.b64decode(re.sub(r"\s", "", img), validate=True)
    except ValueError:
        raise ValueError("img is not valid base64")
    if not data:
        raise ValueError("img is empty")
    return data


class Handler(BaseHTTPRequestHandler):
    ROUTES = {"/v1/api/img/ocr/general": general, "/v1/api/img/ocr/formula": formula}

    def do_POST(self):
        route = self.ROUTES.get(self.path.split("?")[0])
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if route is None:
            return self.send_error(404)
        try:
            fields = form_fields(self.headers.get("Content-Type", ""), body)
            with tempfile.TemporaryDirectory(prefix="ocr-stub-") as tmp:
                path = os.path.join(tmp, "in.img")
                with open(path, "wb") as f:
                    f.write(image_bytes(fields))
                answer = {"code": 0, "message": "success", "data": route(path, os.path.join(tmp, "out"))}
        except Exception as e:  # bad request or unreadable image
            answer = {"code": 1, "message": str(e) or type(e).__name__,
                      "data": {"recognition": None, "content": [], "loc": []}}
        out = json.dumps(answer, ensure_ascii=False).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(out)))
        self.end_headers()
        self.wfile.write(out)

    def do_GET(self):
        self.send_error(404)

    def log_message(self, fmt, *args):
        sys.stderr.write("ocr stand-in: %s\n" % (fmt % args))


if __name__ == "__main__":
    port = int(sys.argv[1] if len(sys.argv) > 1 else os.environ.get("OCR_STUB_PORT") or 8091)
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print("ocr stand-in listening on 127.0.0.1:%d" % port, flush=True)
    server.serve_forever()
