#!/usr/bin/env python3
"""Stand-in firmware for the update server (stubs/UpdateServer): writes an .ehe upgrade file.
Usage: make_ehe.py <PN> <version> > file.ehe
The image is 512 bytes of the device stand-in's own (its PN and version text, repeated), in
records "T:<8-hex address><16 bytes as hex>" from 0x00004000. CheckSum=-XXXX- is the 16-bit sum
of the image bytes in 4 hex digits: what the boot loader answers to 0301;0;02; (0305;XXXX;)."""
import sys

pn, version = sys.argv[1], sys.argv[2]
text = ("%s application %s " % (pn, version)).encode()
image = (text * (512 // len(text) + 1))[:512]
lines = ["# Stand-in firmware made by stubs/UpdateServer/make_ehe.py",
         "PN=" + pn, "Version=" + version, "CheckSum=-%04X-" % (sum(image) & 0xFFFF)]
for i in range(0, len(image), 16):
    lines.append("T:%08X%s" % (0x4000 + i, image[i:i + 16].hex().upper()))
sys.stdout.write("\r\n".join(lines) + "\r\n")
