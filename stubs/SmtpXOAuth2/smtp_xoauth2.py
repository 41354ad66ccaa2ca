#!/usr/bin/env python3
# Runs the real SMTP server aiosmtpd (Debian: python3-aiosmtpd) on 127.0.0.1 with the SASL XOAUTH2
# mechanism, which its command line cannot set up: the mail is accepted only after AUTH XOAUTH2
# with the user and bearer token given, and each mail received is stored in the Maildir given.
#   usage: smtp_xoauth2.py PORT MAILDIR USER TOKEN
import base64, sys, time
from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult


class XOAuth2Mailbox(Mailbox):
    def __init__(self, mail_dir, user, token):
        super().__init__(mail_dir)
        self.user, self.token = user, token

    async def auth_XOAUTH2(self, server, args):
        if len(args) > 1:
            data = base64.b64decode(args[1])
        else:
            data = await server.challenge_auth('')
        fields = dict(f.split('=', 1) for f in data.decode('utf-8', 'replace').split('\x01') if '=' in f)
        ok = fields.get('user') == self.user and fields.get('auth') == 'Bearer ' + self.token
        return AuthResult(success=ok, handled=False, auth_data=self.user if ok else None)


if __name__ == '__main__':
    port, mail_dir, user, token = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]
    controller = Controller(XOAuth2Mailbox(mail_dir, user, token), hostname='127.0.0.1', port=port,
                            auth_require_tls=False, auth_required=True)
    controller.start()
    while True:
        time.sleep(3600)
