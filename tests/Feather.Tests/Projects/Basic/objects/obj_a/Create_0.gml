hp = 10;
show_debug_message(greet("a"));
