#!/bin/bash
# The SFTP tests' server (run as root): sshd on 127.0.0.1 with password login for the user syrevia.
set -e
id syrevia >/dev/null 2>&1 || useradd -m -s /bin/sh syrevia
echo 'syrevia:syrevia' | chpasswd
printf 'ListenAddress 127.0.0.1\nPasswordAuthentication yes\n' > /etc/ssh/sshd_config.d/syrevia.conf
ssh-keygen -A
mkdir -p /run/sshd
pgrep -x sshd >/dev/null || /usr/sbin/sshd
