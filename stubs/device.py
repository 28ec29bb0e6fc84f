#!/usr/bin/env python3
"""Stand-in for the target device's boot loader, which can't be had here.

It answers Autogen.NET the way the program's own code expects (Autogen.SendCommand,
GenerateFirmware, DefaultResponseHandler, EvaluateResponse, AGErrorCodes; FormController's
IsTargetValid_CFM and IsTargetValid_LPA):
  a frame is STX, an optional two-digit address, the command or S-record text, one checksum
  character (Instruction.GetChecksum's rule) and CR; the device echoes each frame and adds its
  reply in the same write: the product information to PF001, the LPA text to ID, '>' (ready) to
  any other command, and to a record its status code before '>' ('>' when the checksum is right,
  'C' when it is wrong).

It listens on TCP 127.0.0.1 (default port 2101), or with --serial on a pseudo-terminal whose other
end gets the given name (a name Mono's SerialPort.GetPortNames lists), answering there only while
the port is set to --baud. Each frame it gets is printed.
"""
import argparse
import functools
import os
import socket
import termios
import threading

STATUS_OK = '>'


def checksum(text):
    chk = sum(ord(c) for c in text) & 0x7F
    return chr(chk + 0x20 if chk < 0x20 else chk)


class Device:
    def __init__(self, args):
        self.args = args
        self.records = 0

    def answer(self, frame):
        """Gives the bytes to send back for one frame (without its CR)."""
        text = frame.decode('latin-1')
        body, chk = text[:-1], text[-1:]
        command = body[1:]
        if len(command) > 2 and command[:2].isdigit():
            print('address %s' % command[:2], flush=True)
            command = command[2:]
        print('got %r' % text, flush=True)
        if command == 'PF001':
            reply = self.args.cfm
        elif command == 'ID':
            reply = self.args.lpa
        elif command.startswith('S'):
            self.records += 1
            status = STATUS_OK if checksum(body) == chk else 'C'
            if self.args.error and self.args.error[0] == self.records:
                status = self.args.error[1]
            reply = status + '>'
        else:
            self.records = 0
            reply = '>'
        return frame + b'\r' + reply.encode('latin-1')

    def serve(self, read, write, speed_ok=lambda: True):
        data = b''
        while True:
            chunk = read()
            if not chunk:
                return
            data += chunk
            while b'\r' in data:
                frame, data = data.split(b'\r', 1)
                if frame and speed_ok():
                    write(self.answer(frame))


def error_option(value):
    record, _, code = value.partition(':')
    return int(record), code or 'E'


def serve_tcp(args):
    server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(('127.0.0.1', args.port))
    server.listen(5)
    print('listening on 127.0.0.1:%d' % args.port, flush=True)
    while True:
        conn, _ = server.accept()
        device = Device(args)
        threading.Thread(target=device.serve, args=(functools.partial(conn.recv, 4096), conn.sendall),
                         daemon=True).start()


def serve_serial(args):
    master, slave = os.openpty()
    if os.path.lexists(args.serial):
        os.remove(args.serial)
    os.symlink(os.ttyname(slave), args.serial)
    speed = getattr(termios, 'B%d' % args.baud)
    print('serial port %s at %d baud' % (args.serial, args.baud), flush=True)
    try:
        Device(args).serve(lambda: os.read(master, 4096), lambda b: os.write(master, b),
                           lambda: termios.tcgetattr(slave)[5] == speed)
    finally:
        os.remove(args.serial)


def main():
    parser = argparse.ArgumentParser(description=__doc__.split('\n')[0])
    parser.add_argument('--port', type=int, default=2101, help='TCP port on 127.0.0.1')
    parser.add_argument('--serial', help='serve on a pseudo-terminal linked to this name instead')
    parser.add_argument('--baud', type=int, default=115200, help='the only baud rate answered')
    parser.add_argument('--cfm', default='PF2001.05-CFM-BRD004-SN0001234567',
                        help='product information answered to PF001')
    parser.add_argument('--lpa', default='LPA56B5.2.1-SN000123456', help='text answered to ID')
    parser.add_argument('--error', type=error_option, metavar='N[:CODE]',
                        help='answer record N with CODE (default E)')
    args = parser.parse_args()
    serve_serial(args) if args.serial else serve_tcp(args)


if __name__ == '__main__':
    main()
