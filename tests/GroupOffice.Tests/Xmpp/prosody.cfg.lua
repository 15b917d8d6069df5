-- prosody for XmppTests: 127.0.0.1 only, plain c2s with SASL PLAIN, own pidfile/data/log in the test's temp dir (@DIR@)
run_as_root = true
pidfile = "@DIR@/prosody.pid"
data_path = "@DIR@/data"
log = { info = "@DIR@/prosody.log" }
interfaces = { "127.0.0.1" }
c2s_ports = { @PORT@ }
c2s_require_encryption = false
allow_unencrypted_plain_auth = true
authentication = "internal_plain"
modules_enabled = { "saslauth"; "posix" }
modules_disabled = { "s2s"; "tls" }
VirtualHost "localhost"
